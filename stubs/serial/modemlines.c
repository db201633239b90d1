/* LD_PRELOAD stand-in for the modem lines of a serial cable, so that Mono's SerialPort can open a
 * pseudo-terminal of a socat pair. A pty refuses the modem-line ioctls (TIOCMGET, TIOCMBIS,
 * TIOCMBIC, TIOCMSET); for those refused calls alone this answers as a connected instrument
 * would: DSR, CTS and CD held. Every other call goes to the real ioctl.
 * A pty also differs from a UART in what tcflush(TCOFLUSH) drops: it reports no output pending
 * (TIOCOUTQ 0), as a UART does once the bytes are on the line, yet its flush drops the bytes that
 * the other end has not read yet. On a pty, TCOFLUSH is left out, so that sent bytes stay sent. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && (errno == ENOTTY || errno == EINVAL)) {
        switch (request) {
        case TIOCMGET:
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
            return 0;
        case TIOCMBIS:
        case TIOCMBIC:
        case TIOCMSET:
            return 0;
        }
    }
    return ret;
}

int tcflush(int fd, int queue_selector)
{
    static int (*real_tcflush)(int, int);
    char name[64];

    if (real_tcflush == NULL)
        real_tcflush = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    if (ttyname_r(fd, name, sizeof(name)) == 0 && strncmp(name, "/dev/pts/", 9) == 0) {
        if (queue_selector == TCOFLUSH)
            return 0;
        if (queue_selector == TCIOFLUSH)
            queue_selector = TCIFLUSH;
    }
    return real_tcflush(fd, queue_selector);
}
