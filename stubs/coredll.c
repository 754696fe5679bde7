/* Stand-in for the Windows CE system library coredll: the two calls the program makes. Each call
 * writes one line to standard error; this machine's clock is never changed. */
#include <stdio.h>

/* SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds. */
int SetSystemTime(const unsigned short *st)
{
	fprintf(stderr, "coredll: SetSystemTime %04u-%02u-%02u %02u:%02u:%02u.%03u UTC\n",
		st[0], st[1], st[3], st[4], st[5], st[6], st[7]);
	return 1;
}

void SystemIdleTimerReset(void)
{
	fprintf(stderr, "coredll: SystemIdleTimerReset\n");
}
