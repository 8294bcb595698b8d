/*
 * Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of the serial ports the updater
 * opens. Here a serial link is a socat pty pair, and a pty has no such lines: Mono's SerialPort
 * sets DTR and RTS when it opens a port and fails with "Inappropriate ioctl for device". Preloaded
 * (LD_PRELOAD=libttylines.so), this wraps ioctl so that the line requests (TIOCMGET, TIOCMSET,
 * TIOCMBIS, TIOCMBIC) that the device refuses succeed: setting lines does nothing, and reading
 * them reports every line up. Any other request, and any device that has the lines, is untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, argument);
    int lines = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
    if (result < 0 && lines && (errno == ENOTTY || errno == EINVAL)) {
        if (request == TIOCMGET && argument != NULL)
            *(int *)argument = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}
