/* Stand-in for a serial cable's modem lines, loaded with LD_PRELOAD: Mono's SerialPort asks for
 * them with TIOCM* ioctls, which a pseudo-terminal refuses (ENOTTY). On a pty those calls are
 * answered here, with DSR, CTS and CD held, so a socat pty stands in for a real serial port. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real(fd, request, arg);
	if (r == -1 && errno == ENOTTY && isatty(fd) &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
		return 0;
	}
	return r;
}
