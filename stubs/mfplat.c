/* Stand-in for Windows' mfplat.dll (Media Foundation), built as a Linux shared library named
   mfplat.dll so that the DllImports in src/Mf.cs load it unchanged. Holds only the functions Mf
   calls; it starts no media platform. */
#include <stdint.h>

#define S_OK 0
#define MF_E_BAD_STARTUP_VERSION ((int32_t)0xC00D36E3)
#define MF_VERSION 0x00020070

int32_t MFStartup(int32_t version, int32_t flags)
{
    (void)flags;

    return version == MF_VERSION ? S_OK : MF_E_BAD_STARTUP_VERSION;
}

int32_t MFShutdown(void)
{
    return S_OK;
}
