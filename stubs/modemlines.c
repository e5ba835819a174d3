/* Stand-in for the modem-control lines of a serial port, which a pseudo-terminal lacks.
 * An LD_PRELOAD shim: DWA100 sets RtsEnable and DtrEnable, so SerialPort.Open asks for the
 * lines and fails on a pty with ENOTTY. Here TIOCMBIS, TIOCMBIC, TIOCMSET and TIOCMGET report
 * success instead (TIOCMGET with no lines set); every other call goes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	rc = real(fd, request, arg);
	if (rc == -1 && errno == ENOTTY &&
	    (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return rc;
}
