/*
 * Declares kernel32.dll imports for the current process and thread ids, setting the last error and
 * restart registration, with related constants.
 */
using System.Runtime.InteropServices;

namespace pelvovo.Common
{
	public class Kernel32
	{
		public const int WM_QUERYENDSESSION = 17;
		public const int ENDSESSION_CLOSEAPP = 1;

		public const int RESTART_NO_CRASH = 1;
		public const int RESTART_NO_HANG = 2;
		public const int RESTART_NO_REBOOT = 8;

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId")]
		public static extern uint GetCurrentProcessId();

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
		public static extern uint GetCurrentThreadId();

		[DllImport("kernel32.dll", EntryPoint = "SetLastError", SetLastError = true)]
		public static extern void SetLastError(uint dwErrCode);

		[DllImport("kernel32.dll", EntryPoint = "RegisterApplicationRestart")]
		public static extern int RegisterApplicationRestart([MarshalAs(UnmanagedType.BStr)] string commandLineArgs, int flags);
	}
}
