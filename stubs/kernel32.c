/*
 * Stand-in for the two kernel32.dll entry points that Teltania's PerformanceClock calls,
 * QueryPerformanceCounter and QueryPerformanceFrequency, which Mono on Linux does not have.
 * The counter is the system's monotonic clock in nanoseconds, so the frequency is 10^9.
 * Built by Teltania/Teltania.csproj into libkernel32stub.so next to Teltania.dll; the
 * dllmap in Teltania.dll.config points kernel32.dll at it.
 */
#include <time.h>

int QueryPerformanceCounter(long long *value)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *value = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *value)
{
    *value = 1000000000LL;
    return 1;
}
