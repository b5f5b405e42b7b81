/*
 * ITrace implementation whose members do nothing, discarding every message and ignoring Close.
 */
namespace pelvovo.Common
{
    public class NullTrace : ITrace
    {
        public void Close() { }

        public void Trace(string format, params object[] args) { }

        public void Trace(string format, object arg0) { }

        public void Trace(string text) { }
    }
}
