// The calls of the native fastboot library (fastbootapi.dll) that its stand-in fastboot.cpp answers
// and the fastboot program stand-in (fastbootprogram.cpp) makes, with their return codes.
#pragma once
#include <cstddef>

typedef int (*IsMyDevice)(const char* deviceId);

// 0 done, 1 no device of the caller, 2 the phone refused (FAIL), 3 bad argument or file.
const int DONE = 0, NO_DEVICE = 1, REFUSED = 2, BAD_ARGUMENT = 3;
// Size of the caller's response and value buffers.
const size_t RESPONSE_SIZE = 256;

extern "C"
{
int FastbootGetVar(const char* name, char* value, int, void*, IsMyDevice isMyDevice);
int FastbootOEM(const char* command, char* response, int, void*, IsMyDevice isMyDevice);
int FastbootOEMWithAllResponse(const char* command, char* response, int cls, void* hwnd, IsMyDevice isMyDevice);
int FlashSingleFile(const char* file, const char* partition, const char*, unsigned int, int, void*, IsMyDevice isMyDevice);
int Boot(const char* file, const char*, const char*, int, void*, IsMyDevice isMyDevice);
int FastbootErasePartition(const char* partition, int, void*, IsMyDevice isMyDevice);
int LoadXML(const char* path, int, void*);
int FlashXML(const char* path, unsigned int, int, void*, IsMyDevice isMyDevice);
int FastbootReboot(int, void*, IsMyDevice isMyDevice);
int FastbootRebootNoWait(int, void*, IsMyDevice isMyDevice);
int FastbootRebootBootloader(int, void*, IsMyDevice isMyDevice);
int FastbootRebootBootloaderNoWait(int, void*, IsMyDevice isMyDevice);
}
