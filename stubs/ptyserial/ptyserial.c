/* Stand-in for the modem control lines (DTR, RTS, ...) of a serial port, for runs where a
 * pseudo-terminal pair stands in for the serial line. A pseudo-terminal has no such lines, and
 * Mono's SerialPort fails to open one when it sets DTR. Loaded with LD_PRELOAD, this keeps the
 * lines of each pseudo-terminal that asks for them, as a serial port's driver would. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, ...);
	va_list args;
	int *argument;
	int result;

	va_start(args, request);
	argument = va_arg(args, int *);
	va_end(args);
	if (!next)
		next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = next(fd, request, argument);
	if (result != -1 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS)
		return result;

	switch (request)
	{
	case TIOCMGET:
		*argument = lines[fd];
		return 0;
	case TIOCMSET:
		lines[fd] = *argument;
		return 0;
	case TIOCMBIS:
		lines[fd] |= *argument;
		return 0;
	case TIOCMBIC:
		lines[fd] &= ~*argument;
		return 0;
	}
	return result;
}
