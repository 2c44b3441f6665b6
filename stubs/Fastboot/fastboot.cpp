// Stand-in for the native fastboot library that CfcNexTest's Fastboot step base calls through
// P/Invoke (fastbootapi.dll, mapped to libfastbootapi.so by CfcNexTest.dll.config). It talks to
// the phone stand-in: the phone's state file (PHONE_STATE, the file stubs/Phone and adb share, one
// "key=value" a line). The phone answers fastboot only while "bootmode=fastboot"; the caller's
// IsMyDevice callback is asked whether the phone (its "serial") is the caller's device.
//   getvar <name>   value of getvar:<name> (${key} names another entry); "unlocked" from the lock state
//   oem <command>   "lock", "unlock <code>" (against fastboot:unlock_code), "config <utag> [value]"
//                   (writes utag:<utag>, answers the tag as the bootloader's INFO lines, run
//                   together), else the reply in oem:<command>
//   flash           partition:<name>=<file name>:<size>; erase removes it; an XML package flashes
//                   and erases its steps; boot sets bootmode=normal; reboots set bootmode
//   lock state      fastboot:lock (locked/unlocked)
// Return codes: see fastbootapi.h.
#include "fastbootapi.h"
#include <sys/file.h>
#include <sys/stat.h>
#include <fcntl.h>
#include <unistd.h>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <map>
#include <sstream>
#include <string>
#include <vector>

namespace
{
typedef std::map<std::string, std::string> State;

std::string StateFile()
{
	const char* file = getenv("PHONE_STATE");
	return file != nullptr && *file != 0 ? file : "phone-state.txt";
}

std::string Unescape(const std::string& value)
{
	std::string text;
	for (size_t i = 0; i < value.size(); i++)
	{
		if (value[i] == '\\' && i + 1 < value.size())
		{
			char next = value[++i];
			text += next == 'n' ? '\n' : next == 'r' ? '\r' : next;
		}
		else
		{
			text += value[i];
		}
	}
	return text;
}

std::string Escape(const std::string& value)
{
	std::string text;
	for (char c : value)
	{
		text += c == '\\' ? "\\\\" : c == '\n' ? "\\n" : c == '\r' ? "\\r" : std::string(1, c);
	}
	return text;
}

State Load(const std::string& file)
{
	State state;
	std::ifstream in(file);
	std::string line;
	while (std::getline(in, line))
	{
		size_t equals = line.find('=');
		if (equals != std::string::npos && equals > 0 && line[0] != '#')
		{
			std::string key = line.substr(0, equals);
			key.erase(key.find_last_not_of(" \t") + 1);
			state[key.substr(key.find_first_not_of(" \t"))] = Unescape(line.substr(equals + 1));
		}
	}
	return state;
}

void Save(const std::string& file, const State& state)
{
	std::string temporary = file + ".new";
	{
		std::ofstream out(temporary, std::ios::binary);
		for (const auto& pair : state)
		{
			out << pair.first << '=' << Escape(pair.second) << '\n';
		}
	}
	rename(temporary.c_str(), file.c_str());
}

std::string Get(const State& state, const std::string& key)
{
	auto found = state.find(key);
	return found == state.end() ? std::string() : found->second;
}

// Replaces each ${key} with that entry's value.
std::string Expand(const State& state, std::string value)
{
	size_t start;
	while ((start = value.find("${")) != std::string::npos)
	{
		size_t end = value.find('}', start);
		if (end == std::string::npos)
		{
			break;
		}
		value.replace(start, end + 1 - start, Get(state, value.substr(start + 2, end - start - 2)));
	}
	return value;
}

std::string Text(const char* text)
{
	return text != nullptr ? text : "";
}

void Reply(char* buffer, const std::string& text)
{
	if (buffer != nullptr)
	{
		snprintf(buffer, RESPONSE_SIZE, "%s", text.c_str());
	}
}

// Runs one command against the phone in fastboot mode under the state file's lock; saves the
// state when the command succeeds.
template <typename Command> int Run(IsMyDevice isMyDevice, bool needDevice, Command command)
{
	std::string file = StateFile();
	int lock = open((file + ".lock").c_str(), O_RDWR | O_CREAT, 0666);
	if (lock >= 0)
	{
		flock(lock, LOCK_EX);
	}
	State state = Load(file);
	int result;
	if (needDevice && (Get(state, "bootmode") != "fastboot" || Get(state, "power") == "off" ||
		(isMyDevice != nullptr && !isMyDevice(Get(state, "serial").c_str()))))
	{
		result = NO_DEVICE;
	}
	else
	{
		result = command(state);
		if (result == DONE)
		{
			Save(file, state);
		}
	}
	if (lock >= 0)
	{
		close(lock);
	}
	return result;
}

int Flash(State& state, const std::string& partition, const std::string& path)
{
	struct stat info;
	if (partition.empty() || stat(path.c_str(), &info) != 0)
	{
		return BAD_ARGUMENT;
	}
	std::string name = path.substr(path.find_last_of("/\\") + 1);
	state["partition:" + partition] = name + ":" + std::to_string(info.st_size);
	return DONE;
}

std::string Attribute(const std::string& element, const std::string& name)
{
	std::string marker = " " + name + "=\"";
	size_t start = element.find(marker);
	if (start == std::string::npos)
	{
		return std::string();
	}
	start += marker.size();
	return element.substr(start, element.find('"', start) - start);
}

// The <step .../> elements of a flash package XML; empty when the file has none.
std::vector<std::string> Steps(const std::string& path)
{
	std::vector<std::string> steps;
	std::ifstream in(path);
	std::stringstream text;
	text << in.rdbuf();
	std::string xml = text.str();
	for (size_t start = xml.find("<step "); start != std::string::npos; start = xml.find("<step ", start + 1))
	{
		steps.push_back(xml.substr(start, xml.find('>', start) - start));
	}
	return steps;
}

std::string Folder(const std::string& path)
{
	size_t slash = path.find_last_of("/\\");
	return slash == std::string::npos ? std::string() : path.substr(0, slash + 1);
}

int Oem(State& state, const std::string& command, char* response)
{
	std::istringstream words(command);
	std::string verb, argument, value;
	words >> verb >> argument;
	std::getline(words >> std::ws, value);
	if (verb == "lock" && argument.empty())
	{
		state["fastboot:lock"] = "locked";
		return DONE;
	}
	if (verb == "unlock")
	{
		if (argument.empty() || argument != Get(state, "fastboot:unlock_code"))
		{
			Reply(response, "FAILunlock code is not correct");
			return REFUSED;
		}
		state["fastboot:lock"] = "unlocked";
		return DONE;
	}
	if (verb == "config" && !argument.empty())
	{
		if (!value.empty())
		{
			state["utag:" + argument] = value;
		}
		Reply(response, "INFO<UTAG name=\"" + argument + "\">INFO  <value>INFO    " + Get(state, "utag:" + argument) + "INFO  </value>INFO</UTAG>");
		return DONE;
	}
	auto found = state.find("oem:" + command);
	if (found == state.end())
	{
		Reply(response, "FAILunknown command");
		return REFUSED;
	}
	Reply(response, Expand(state, found->second));
	return DONE;
}

int Reboot(IsMyDevice isMyDevice, const char* mode)
{
	return Run(isMyDevice, true, [mode](State& state) { state["bootmode"] = mode; return DONE; });
}
}

extern "C"
{
int FastbootGetVar(const char* name, char* value, int, void*, IsMyDevice isMyDevice)
{
	std::string variable = Text(name);
	return Run(isMyDevice, true, [&](State& state) {
		if (variable == "unlocked")
		{
			Reply(value, Get(state, "fastboot:lock") == "unlocked" ? "yes" : "no");
			return DONE;
		}
		auto found = state.find("getvar:" + variable);
		if (found == state.end())
		{
			Reply(value, "");
			return REFUSED;
		}
		Reply(value, Expand(state, found->second));
		return DONE;
	});
}

int FastbootOEM(const char* command, char* response, int, void*, IsMyDevice isMyDevice)
{
	Reply(response, "");
	std::string text = Text(command);
	return Run(isMyDevice, true, [&](State& state) { return Oem(state, text, response); });
}

int FastbootOEMWithAllResponse(const char* command, char* response, int cls, void* hwnd, IsMyDevice isMyDevice)
{
	return FastbootOEM(command, response, cls, hwnd, isMyDevice);
}

int FlashSingleFile(const char* file, const char* partition, const char*, unsigned int, int, void*, IsMyDevice isMyDevice)
{
	std::string path = Text(file), name = Text(partition);
	return Run(isMyDevice, true, [&](State& state) { return Flash(state, name, path); });
}

int Boot(const char* file, const char*, const char*, int, void*, IsMyDevice isMyDevice)
{
	struct stat info;
	if (file == nullptr || stat(file, &info) != 0)
	{
		return BAD_ARGUMENT;
	}
	return Reboot(isMyDevice, "normal");
}

int FastbootErasePartition(const char* partition, int, void*, IsMyDevice isMyDevice)
{
	std::string name = Text(partition);
	return Run(isMyDevice, true, [&](State& state) { state.erase("partition:" + name); return name.empty() ? BAD_ARGUMENT : DONE; });
}

int LoadXML(const char* path, int, void*)
{
	return Steps(Text(path)).empty() ? BAD_ARGUMENT : DONE;
}

int FlashXML(const char* path, unsigned int, int, void*, IsMyDevice isMyDevice)
{
	std::string xml = Text(path);
	std::vector<std::string> steps = Steps(xml);
	if (steps.empty())
	{
		return BAD_ARGUMENT;
	}
	return Run(isMyDevice, true, [&](State& state) {
		for (const std::string& step : steps)
		{
			std::string operation = Attribute(step, "operation"), partition = Attribute(step, "partition");
			int result = DONE;
			if (operation == "flash")
			{
				result = Flash(state, partition, Folder(xml) + Attribute(step, "filename"));
			}
			else if (operation == "erase")
			{
				state.erase("partition:" + partition);
			}
			else if (operation == "oem")
			{
				result = Oem(state, Attribute(step, "var"), nullptr);
			}
			if (result != DONE)
			{
				return result;
			}
		}
		return DONE;
	});
}

int FastbootReboot(int, void*, IsMyDevice isMyDevice)
{
	return Reboot(isMyDevice, "normal");
}

int FastbootRebootNoWait(int, void*, IsMyDevice isMyDevice)
{
	return Reboot(isMyDevice, "normal");
}

int FastbootRebootBootloader(int, void*, IsMyDevice isMyDevice)
{
	return Reboot(isMyDevice, "fastboot");
}

int FastbootRebootBootloaderNoWait(int, void*, IsMyDevice isMyDevice)
{
	return Reboot(isMyDevice, "fastboot");
}
}
