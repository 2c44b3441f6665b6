/* Stand-in for the Kernel32 calls of 003: the two timer calls PerformanceTimer makes
   (QueryPerformanceCounter and QueryPerformanceFrequency: the monotonic clock in nanoseconds), and
   the serial port calls of the diagnostic transport (PnPDeviceDiagnosticTransport): CreateFile opens
   the device path after the Win32 device prefix "\\.\" (the path the device settings file names)
   and SetCommTimeouts sets its read timeouts. The transport reads and writes the handle through a
   FileStream, so CreateFile opens the path through the runtime's own file layer (System.IO.MonoIO,
   reached with Mono's embedding API from the Mono process that loads this library): the handle is
   then one the runtime knows, and still the device's file descriptor. Built into
   libkernel32standin.so beside CfcNexTest.dll and mapped by CfcNexTest.dll.config. */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <termios.h>
#include <time.h>

/* The parts of Mono's embedding API used here (exported by the mono executable). */
typedef struct _MonoObject MonoObject;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoMethodDesc MonoMethodDesc;
extern void *mono_get_corlib(void);
extern void *mono_domain_get(void);
extern void *mono_class_from_name(void *image, const char *name_space, const char *name);
extern MonoMethodDesc *mono_method_desc_new(const char *name, int include_namespace);
extern MonoMethod *mono_method_desc_search_in_class(MonoMethodDesc *desc, void *klass);
extern void mono_method_desc_free(MonoMethodDesc *desc);
extern MonoObject *mono_string_new(void *domain, const char *text);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define ERROR_GEN_FAILURE 31
#define MAXDWORD 0xFFFFFFFFu

typedef struct
{
	uint32_t ReadIntervalTimeout;
	uint32_t ReadTotalTimeoutMultiplier;
	uint32_t ReadTotalTimeoutConstant;
	uint32_t WriteTotalTimeoutMultiplier;
	uint32_t WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

int QueryPerformanceCounter(long long *count)
{
	struct timespec now;
	if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
		return 0;
	*count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}

/* MonoIO.Open(string, FileMode, FileAccess, FileShare, FileOptions, out MonoIOError): the file layer
   behind FileStream. Its FileMode, FileAccess, FileShare and FileOptions values are those of the Win32
   creation disposition, share mode and flags, and its error the Win32 one. */
static MonoMethod *runtime_open(void)
{
	static MonoMethod *open;
	if (open == NULL)
	{
		MonoMethodDesc *desc = mono_method_desc_new("System.IO.MonoIO:Open(string,System.IO.FileMode,System.IO.FileAccess,"
			"System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)", 1);
		open = mono_method_desc_search_in_class(desc, mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO"));
		mono_method_desc_free(desc);
	}
	return open;
}

/* The handle of the opened device, or INVALID_HANDLE_VALUE with the Win32 error as the last error. */
intptr_t CreateFile(const char *fileName, uint32_t desiredAccess, int32_t shareMode, void *securityAttributes,
	int32_t creationDisposition, int32_t flagsAndAttributes, void *templateFile)
{
	/* FileAccess has Read 1 and Write 2. */
	int32_t access = ((desiredAccess & GENERIC_READ) ? 1 : 0) | ((desiredAccess & GENERIC_WRITE) ? 2 : 0), error = ERROR_GEN_FAILURE;
	intptr_t handle = INVALID_HANDLE_VALUE;
	MonoMethod *open = runtime_open();
	MonoObject *exception = NULL, *result;
	void *args[6];
	(void)securityAttributes;
	(void)templateFile;
	if (strncmp(fileName, "\\\\.\\", 4) == 0)
		fileName += 4;
	args[0] = mono_string_new(mono_domain_get(), fileName);
	args[1] = &creationDisposition;
	args[2] = &access;
	args[3] = &shareMode;
	args[4] = &flagsAndAttributes;
	args[5] = &error;
	result = open == NULL ? NULL : mono_runtime_invoke(open, NULL, args, &exception);
	if (result != NULL && exception == NULL)
		handle = *(intptr_t *)mono_object_unbox(result);
	errno = handle == INVALID_HANDLE_VALUE ? (error != 0 ? error : ERROR_GEN_FAILURE) : 0;
	return handle;
}

/* A serial line's read timeouts: with an interval of MAXDWORD a read returns at once with what has
   arrived, and with nothing there waits for a byte at most the total timeout constant (VMIN 0, VTIME
   in tenths of a second up to 25.5 s; no constant: no wait); otherwise it waits for a byte (VMIN 1). */
int SetCommTimeouts(intptr_t file, const COMMTIMEOUTS *timeouts)
{
	struct termios line;
	uint32_t tenths = (timeouts->ReadTotalTimeoutConstant + 99) / 100;
	if (tcgetattr((int)file, &line) != 0)
		return 0;
	line.c_cc[VMIN] = timeouts->ReadIntervalTimeout == MAXDWORD ? 0 : 1;
	line.c_cc[VTIME] = (cc_t)(tenths > 255 ? 255 : tenths);
	if (tcsetattr((int)file, TCSANOW, &line) != 0)
		return 0;
	errno = 0;
	return 1;
}
