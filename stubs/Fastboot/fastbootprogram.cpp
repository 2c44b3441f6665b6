// Stand-in for the fastboot command-line program (fastboot.exe) that the FastbootShell and
// FastbootFormatPartition steps start from the executive's current folder:
//   fastboot [-s <serial>] <command> [arguments]
// It is built with the fastboot library stand-in (fastboot.cpp) and makes that library's calls, so
// the phone stand-in's state file (PHONE_STATE) answers it as it answers the library: only while
// "bootmode=fastboot" and, with -s, only a phone of that "serial".
//   getvar <name>, oem <command ...>, flash <partition> <file>, erase <partition>, boot <file>,
//   reboot, reboot bootloader, reboot-bootloader
//   format <partition>   an empty image of the phone's getvar partition-type:<partition> and
//                        partition-size:<partition>, flashed to the partition
// Like fastboot it writes its status to standard error; exit code 0 when the phone did the command.
#include "fastbootapi.h"
#include <fcntl.h>
#include <unistd.h>
#include <cstdio>
#include <cstdlib>
#include <string>
#include <vector>

namespace
{
std::string serial;

int IsSerial(const char* deviceId)
{
	return serial.empty() || serial == deviceId;
}

// Prints the outcome of a library call as fastboot does (the phone's INFO lines as the
// bootloader's) and gives the exit code.
int Report(int result, const std::string& response)
{
	if (result == NO_DEVICE)
	{
		fprintf(stderr, "fastboot: error: no device %s in fastboot mode\n", serial.empty() ? "" : serial.c_str());
		return 1;
	}
	if (result == BAD_ARGUMENT)
	{
		fprintf(stderr, "fastboot: error: bad argument or file\n");
		return 1;
	}
	if (result == REFUSED)
	{
		fprintf(stderr, "FAILED (remote: '%s')\nfastboot: error: Command failed\n", response.compare(0, 4, "FAIL") == 0 ? response.substr(4).c_str() : response.c_str());
		return 1;
	}
	// The phone's INFO lines come run together ("INFOa INFOb"): each is a line of the bootloader's.
	size_t start = response.compare(0, 4, "INFO") == 0 ? 4 : 0;
	while (start < response.size())
	{
		size_t end = response.find("INFO", start);
		std::string line = response.substr(start, end == std::string::npos ? std::string::npos : end - start);
		if (!line.empty())
		{
			fprintf(stderr, "(bootloader) %s\n", line.c_str());
		}
		start = end == std::string::npos ? response.size() : end + 4;
	}
	fprintf(stderr, "OKAY\nFinished.\n");
	return 0;
}

int Format(const std::string& partition)
{
	char type[RESPONSE_SIZE] = "", size[RESPONSE_SIZE] = "";
	int result = FastbootGetVar(("partition-type:" + partition).c_str(), type, 0, nullptr, IsSerial);
	if (result == DONE)
	{
		result = FastbootGetVar(("partition-size:" + partition).c_str(), size, 0, nullptr, IsSerial);
	}
	if (result != NO_DEVICE && (result != DONE || *type == 0 || *size == 0))
	{
		fprintf(stderr, "fastboot: error: Formatting is not supported for file system with type '%s'.\n", type);
		return 1;
	}
	if (result != DONE)
	{
		return Report(result, "");
	}
	char folder[] = "/tmp/fastboot-XXXXXX";
	if (mkdtemp(folder) == nullptr)
	{
		return Report(BAD_ARGUMENT, "");
	}
	std::string image = std::string(folder) + "/" + partition + "." + type;
	int file = open(image.c_str(), O_CREAT | O_WRONLY, 0644);
	if (file < 0 || ftruncate(file, strtoll(size, nullptr, 0)) != 0)
	{
		result = BAD_ARGUMENT;
	}
	else
	{
		result = FlashSingleFile(image.c_str(), partition.c_str(), nullptr, 0, 0, nullptr, IsSerial);
	}
	if (file >= 0)
	{
		close(file);
	}
	unlink(image.c_str());
	rmdir(folder);
	return Report(result, "");
}
}

int main(int argc, char** argv)
{
	std::vector<std::string> words(argv + 1, argv + argc);
	if (words.size() >= 2 && words[0] == "-s")
	{
		serial = words[1];
		words.erase(words.begin(), words.begin() + 2);
	}
	std::string command = words.empty() ? std::string() : words[0];
	char response[RESPONSE_SIZE] = "";
	if (command == "getvar" && words.size() == 2)
	{
		int result = FastbootGetVar(words[1].c_str(), response, 0, nullptr, IsSerial);
		if (result == DONE)
		{
			fprintf(stderr, "%s: %s\nFinished.\n", words[1].c_str(), response);
			return 0;
		}
		return Report(result, result == REFUSED ? "GetVar Variable Not found" : "");
	}
	if (command == "oem" && words.size() >= 2)
	{
		std::string text = words[1];
		for (size_t i = 2; i < words.size(); i++)
		{
			text += " " + words[i];
		}
		return Report(FastbootOEMWithAllResponse(text.c_str(), response, 0, nullptr, IsSerial), response);
	}
	if (command == "flash" && words.size() == 3)
	{
		return Report(FlashSingleFile(words[2].c_str(), words[1].c_str(), nullptr, 0, 0, nullptr, IsSerial), "");
	}
	if (command == "erase" && words.size() == 2)
	{
		return Report(FastbootErasePartition(words[1].c_str(), 0, nullptr, IsSerial), "");
	}
	if (command == "format" && words.size() == 2)
	{
		return Format(words[1]);
	}
	if (command == "boot" && words.size() == 2)
	{
		return Report(Boot(words[1].c_str(), nullptr, nullptr, 0, nullptr, IsSerial), "");
	}
	if (command == "reboot" && words.size() == 1)
	{
		return Report(FastbootReboot(0, nullptr, IsSerial), "");
	}
	if ((command == "reboot" && words.size() == 2 && words[1] == "bootloader") || (command == "reboot-bootloader" && words.size() == 1))
	{
		return Report(FastbootRebootBootloader(0, nullptr, IsSerial), "");
	}
	fprintf(stderr, "fastboot: usage: unknown command %s\n", command.c_str());
	return 1;
}
