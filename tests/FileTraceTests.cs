using System;
using System.IO;
using Xunit;
using pelvovo.Common;

// FileTrace points Console.Error at its file, so tests that touch Console don't run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelvovo.Common.Tests
{
    /// <summary>
    /// Each test gets a folder of its own under the application data folder, derived as FileTrace
    /// derives it; Console and the folder are restored and removed afterwards.
    /// </summary>
    public class FileTraceTests : IDisposable
    {
        readonly TextWriter output = Console.Out;
        readonly TextWriter error = Console.Error;
        readonly string relativePath = "/pelvovo-tests-" + Guid.NewGuid().ToString("N");

        string Folder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + relativePath;

        string TraceFile(int i) => Path.Combine(Folder, "trace" + i + ".txt");

        public void Dispose()
        {
            Console.SetOut(output);
            Console.SetError(error);

            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        [Fact]
        public void WritesEachOverloadBetweenHeaderAndTrailer()
        {
            var trace = new FileTrace(relativePath);
            trace.Trace("plain {0} text");
            trace.Trace("one argument {0}", 1);
            trace.Trace("{0} and {1}", "two", 3);
            trace.Close();

            var lines = File.ReadAllLines(TraceFile(0));

            Assert.Equal("START OF TRACE", lines[0]);
            Assert.Equal("-", lines[5]);
            Assert.Matches(@"^\d.*\.\d{3}: plain \{0\} text$", lines[6]);
            Assert.Matches(@"^\d.*\.\d{3}: one argument 1$", lines[7]);
            Assert.Matches(@"^\d.*\.\d{3}: two and 3$", lines[8]);
            Assert.Equal("END OF TRACE", lines[9]);
            Assert.Equal(11, lines.Length);
        }

        [Fact]
        public void NullTraceWritesNothing()
        {
            var parent = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/");
            var before = Directory.GetFileSystemEntries(parent);
            var console = new StringWriter();
            Console.SetOut(console);
            Console.SetError(console);

            ITrace trace = new NullTrace();
            trace.Trace("plain text");
            trace.Trace("one argument {0}", 1);
            trace.Trace("{0} and {1}", "two", 3);
            trace.Close();

            Assert.Equal("", console.ToString());
            Assert.Equal(before, Directory.GetFileSystemEntries(parent));
        }
    }
}
