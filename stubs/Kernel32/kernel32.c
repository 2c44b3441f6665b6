/* Stand-in for the two Kernel32 timer calls 003's PerformanceTimer makes (QueryPerformanceCounter and
   QueryPerformanceFrequency): the monotonic clock in nanoseconds. Built into libkernel32standin.so beside
   CfcNexTest.dll and mapped by CfcNexTest.dll.config. */
#include <time.h>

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
