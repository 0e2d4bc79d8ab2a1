/* Stand-in part: loaded (LD_PRELOAD) only when the configurator runs against the panel stand-in.
 * Mono's SerialPort.Open asks for the modem lines (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC); a pty
 * answers those with ENOTTY. This wrapper calls the real ioctl and, only for those four requests
 * failing with ENOTTY, reports success instead (TIOCMGET gives 0: no modem lines).
 * Build: gcc -shared -fPIC -O2 -o stubs/libptyioctl.so stubs/ptyioctl.c -ldl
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
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
