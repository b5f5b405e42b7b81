/*
 * Tracing contract: Close plus three message overloads, implemented by FileTrace and NullTrace.
 */
namespace pelvovo.Common
{
    public interface ITrace
    {
        void Close();

        void Trace(string format, params object[] args);

        void Trace(string format, object arg0);

        void Trace(string text);
    }
}
