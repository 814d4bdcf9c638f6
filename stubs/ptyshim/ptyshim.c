/*
 * Stand-in for a serial port's modem lines (DTR, RTS, CTS, DSR, CD, RI) on a pseudo-terminal.
 *
 * A pty has no modem lines, so ioctl(TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) fails there with ENOTTY,
 * and Mono's SerialPort.Open fails with "Inappropriate ioctl for device". Preloaded with
 * LD_PRELOAD, this ioctl answers those four requests with success when the real call fails with
 * ENOTTY (TIOCMGET reports no lines set) and passes every other call through unchanged.
 *
 * Build: gcc -shared -fPIC -o stubs/ptyshim/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list args;
    void *arg;
    int result, saved_errno = errno;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = saved_errno;
        return 0;
    }
    return result;
}
