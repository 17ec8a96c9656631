/*
 * Stand-in for Windows' kernel32.dll, not the real thing: the two functions that
 * RenvaRel.Framework.Win32 calls, built into libkernel32.so for Mono.
 * A failed call returns FALSE (0) with the Win32 error code in errno.
 */
#include <errno.h>
#include <stdint.h>

#define ERROR_INVALID_HANDLE 6

/* The pseudo handle of the calling process, as on Windows. */
intptr_t GetCurrentProcess(void)
{
	return -1;
}

int CloseHandle(intptr_t handle)
{
	if (handle == 0) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	return 1;
}
