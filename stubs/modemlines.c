/*
 * Stand-in for a serial adapter's modem lines (RTS, DTR, CTS, ...), preloaded into mono with
 * LD_PRELOAD. A pseudo-terminal, such as the port of the MCU loader stand-in (McuLoader.cs), has no
 * modem lines: the kernel answers ENOTTY to TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, and Mono's
 * SerialPort.Open then throws. Where that happens, the lines' state is kept here and the call
 * succeeds. Every other call goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (real_ioctl == 0)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    int ret = real_ioctl(fd, request, arg);
    if (ret != -1 || errno != ENOTTY)
    {
        return ret;
    }

    int *bits = (int *)arg;
    switch (request)
    {
    case TIOCMGET: *bits = lines;   return 0;
    case TIOCMSET: lines = *bits;   return 0;
    case TIOCMBIS: lines |= *bits;  return 0;
    case TIOCMBIC: lines &= ~*bits; return 0;
    }
    return ret;
}
