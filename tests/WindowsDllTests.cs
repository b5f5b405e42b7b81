/*
 * Calls each Kernel32 and Mf import once and checks the result against this process's identity or
 * against zero as success.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using pelvovo.Common;

namespace pelvovo.Common.Tests
{
    /// <summary>
    /// Kernel32 and Mf call the stand-ins that stubs/ builds as kernel32.dll and mfplat.dll.
    /// </summary>
    public class WindowsDllTests
    {
        [Fact]
        public void Kernel32AnswersForThisProcess()
        {
            Assert.Equal((uint)Environment.ProcessId, Kernel32.GetCurrentProcessId());

            // A value set through Kernel32.SetLastError is what Marshal.GetLastWin32Error then
            // reports.
            Kernel32.SetLastError(1234);
            Assert.Equal(1234, Marshal.GetLastWin32Error());

            Assert.Equal(0, Kernel32.RegisterApplicationRestart("/restarted",
                Kernel32.RESTART_NO_CRASH | Kernel32.RESTART_NO_HANG | Kernel32.RESTART_NO_REBOOT));
        }

        [Fact]
        public void MfStartsUpAndShutsDown()
        {
            // Zero is the success HRESULT for both calls, made in startup-then-shutdown order.
            Assert.Equal(0, Mf.MFStartup(Mf.MF_VERSION));
            Assert.Equal(0, Mf.MFShutdown());
        }
    }
}
