/* Stand-in for the modem-control lines of a serial port, the part of one that a pseudo-terminal lacks
 * (used with ledcontroller, whose port is a pseudo-terminal). Mono's SerialPort.Open sets RTS and DTR
 * with TIOCMGET/TIOCMSET, which a pseudo-terminal refuses (ENOTTY). Loaded with LD_PRELOAD, this
 * answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on a pseudo-terminal the way a serial port without
 * modem lines does (no line set; setting one changes nothing); every other ioctl goes to libc's.
 * Built by the CfcNexTest build (make). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Pseudo-terminal slaves are the character devices of majors 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, ...);
    va_list args;
    void *arg;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    if (next == NULL)
        next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return next(fd, request, arg);
}
