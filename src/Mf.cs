/*
 * Imports Media Foundation startup and shutdown from mfplat.dll, with ExactSpelling so only the
 * exact export names are looked up.
 */
using System.Runtime.InteropServices;

namespace pelvovo.Common
{
	public class Mf
	{
		public const int MF_SDK_VERSION = 0x0002;
		public const int MF_API_VERSION = 0x0070;
		/// <summary>
		/// SDK version in the high 16 bits, API in the low: 0x00020070.
		/// </summary>
		public const int MF_VERSION = (MF_SDK_VERSION << 16 | MF_API_VERSION);

		[DllImport("mfplat.dll", ExactSpelling = true)]
		public static extern int MFStartup(int version, int dwFlags = 0);

		[DllImport("mfplat.dll", ExactSpelling = true)]
		public static extern int MFShutdown();
	}
}
