/* Stand-in for Windows' kernel32.dll, built as a Linux shared library named kernel32.dll so that
   the DllImports in src/Kernel32.cs load it unchanged. Holds only the functions Kernel32 calls. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <unistd.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define RESTART_MAX_CMD_LINE 1024
#define RESTART_FLAGS (1 | 2 | 4 | 8)   /* NO_CRASH, NO_HANG, NO_PATCH, NO_REBOOT */

uint32_t GetCurrentProcessId(void)
{
    return (uint32_t)getpid();
}

uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)gettid();
}

/* The runtime reads errno after a call marked SetLastError, so this is what GetLastWin32Error
   returns. */
void SetLastError(uint32_t code)
{
    errno = (int)code;
}

/* The command line arrives as a BSTR of UTF-16 characters. Nothing is restarted here. */
int32_t RegisterApplicationRestart(const uint16_t *commandLine, int32_t flags)
{
    size_t length = 0;

    while (commandLine != NULL && commandLine[length] != 0)
    {
        length++;
    }

    if (length > RESTART_MAX_CMD_LINE || (flags & ~RESTART_FLAGS) != 0)
    {
        return E_INVALIDARG;
    }

    return S_OK;
}
