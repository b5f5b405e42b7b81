using System.Runtime.InteropServices;

namespace pelvovo.Common.Example
{
    /// <summary>
    /// Usage: example [relativePath message...]. With a relative path the messages are traced into
    /// trace files under the application data folder + relativePath; with no arguments tracing is
    /// not wanted and a NullTrace discards them.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ITrace trace = args.Length > 0 ? new FileTrace(args[0]) : new NullTrace();

            trace.Trace("MFStartup: {0}", Mf.MFStartup(Mf.MF_VERSION));
            trace.Trace("Process {0}, thread {1}", Kernel32.GetCurrentProcessId(), Kernel32.GetCurrentThreadId());
            trace.Trace("RegisterApplicationRestart: {0}", Kernel32.RegisterApplicationRestart(string.Join(" ", args),
                Kernel32.RESTART_NO_CRASH | Kernel32.RESTART_NO_HANG | Kernel32.RESTART_NO_REBOOT));

            for (var i = 1; i < args.Length; i++)
            {
                var buffer = NativeConversion.AllocUTF8Buffer(args[i]);

                trace.Trace(Marshal.PtrToStringUTF8(buffer));
                NativeConversion.FreeUTF8Buffer(buffer);
            }

            trace.Trace("MFShutdown: {0}", Mf.MFShutdown());
            trace.Close();
        }
    }
}
