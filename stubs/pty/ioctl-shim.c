/* Stand-in helper for serial devices on a pseudo-terminal (no serial hardware here).
 * Mono's SerialPort.Open sets DTR/RTS with ioctl(TIOCMBIS/TIOCMBIC/TIOCMGET/TIOCMSET), which a pty refuses
 * with ENOTTY. Loaded with LD_PRELOAD, this answers those four requests with success when the real call fails.
 * Build: gcc -shared -fPIC -o ioctl-shim.so ioctl-shim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg) *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        return 0;
    }
    return rc;
}
