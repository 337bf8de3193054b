/* Stand-in for kernel32.dll's GetTickCount, which Mono does not have: milliseconds since the
   machine started, wrapping at 2^32. SMUpdate.exe.config maps the DllImport here. */
#include <stdint.h>
#include <time.h>

uint32_t GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}
