/*
 * Exercises FileTrace and NullTrace through their public calls and reads the resulting files back.
 * It covers the header and trailer layout, the three Trace overloads, the redirection of
 * Console.Error, size-based rotation, the choice of which numbered file to open, and the dropping
 * of messages once the writer's queue is full. Each test builds a FileTrace on its own folder,
 * traces, calls Close and then inspects trace0.txt onward. WaitFor is the exception: it polls a
 * file the writer still has open. Dispose runs after each test, puts back any console writer a
 * test replaced and deletes the folder.
 */
using System;
using System.IO;
using System.Threading;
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
        /// <summary>
        /// The size at which a file counts as full, and the number of names, trace0.txt to
        /// trace4.txt, that the rotation and selection asserts assume.
        /// </summary>
        const int MaxFileSize = 1024 * 1024;
        const int MaxFileCount = 5;

        /// <summary>
        /// Captured when xUnit creates the class for a test, before test code replaces the writers,
        /// so Dispose can restore them.
        /// </summary>
        readonly TextWriter output = Console.Out;
        readonly TextWriter error = Console.Error;
        /// <summary>
        /// The leading slash supplies the separator when Folder appends this to the application
        /// data path, and the GUID makes the folder unique to each test instance.
        /// </summary>
        readonly string relativePath = "/pelvovo-tests-" + Guid.NewGuid().ToString("N");

        string Folder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + relativePath;

        string TraceFile(int i) => Path.Combine(Folder, "trace" + i + ".txt");

        void WaitFor(string text)
        {
            // Polls every 10 ms for up to 1000 tries, about ten seconds, because the writer runs
            // behind the caller and text appears only once it catches up.
            for (var tries = 0; !File.ReadAllText(TraceFile(0)).Contains(text); tries++)
            {
                Assert.True(tries < 1000, "the writer never wrote " + text);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Console.SetOut(output);
            Console.SetError(error);

            // The recursive delete also removes any rotated files the test left behind.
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

            // Index 0 is the header and index 5 is the dash line that ends it, so messages start
            // at index 6 and the trailer sits at 9. The count of 11 allows one further line after
            // it.
            Assert.Equal("START OF TRACE", lines[0]);
            Assert.Equal("-", lines[5]);
            // With no arguments, {0} stays literal instead of being formatted. Each message
            // follows a timestamp that ends in milliseconds and a colon.
            Assert.Matches(@"^\d.*\.\d{3}: plain \{0\} text$", lines[6]);
            Assert.Matches(@"^\d.*\.\d{3}: one argument 1$", lines[7]);
            Assert.Matches(@"^\d.*\.\d{3}: two and 3$", lines[8]);
            Assert.Equal("END OF TRACE", lines[9]);
            Assert.Equal(11, lines.Length);
        }

        [Fact]
        public void StandardErrorGoesToTheTraceFileUntilClose()
        {
            var console = new StringWriter();
            Console.SetError(console);

            var trace = new FileTrace(relativePath);
            Console.Error.WriteLine("standard error");
            trace.Close();
            Console.Error.WriteLine("after close");

            Assert.Contains("standard error", File.ReadAllLines(TraceFile(0)));
            // Close hands Console.Error back to the writer that was current before construction,
            // so only the line written after Close reaches the StringWriter.
            Assert.Equal("after close" + Environment.NewLine, console.ToString());
        }

        [Fact]
        public void NullTraceWritesNothing()
        {
            // A snapshot of the application data folder, compared afterwards to show that
            // NullTrace created nothing there.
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

        [Fact]
        public void RotatesToTheNextFileOnceTheSizeIsReached()
        {
            Console.SetOut(TextWriter.Null);
            // Two messages of 524288 characters plus their timestamps exceed the 1048576-byte
            // limit. The second still lands in trace0.txt, and the third opens trace1.txt without
            // a header of its own.
            var half = new string('x', MaxFileSize / 2);

            var trace = new FileTrace(relativePath);
            trace.Trace(half);
            trace.Trace(half);
            trace.Trace("after rotation");
            trace.Close();

            var first = File.ReadAllLines(TraceFile(0));
            Assert.Equal(2, Array.FindAll(first, line => line.EndsWith(half)).Length);
            Assert.DoesNotContain(first, line => line.EndsWith("after rotation"));
            Assert.EndsWith(": after rotation", File.ReadAllLines(TraceFile(1))[0]);
        }

        /// <summary>
        /// hoursAgo lays out the files before the trace opens: -1 missing, 0 below the limit, n a
        /// full file last written n hours ago.
        /// </summary>
        [Theory]
        [InlineData(new[] { 2, 0 }, 1)]             // below the limit: appended to
        [InlineData(new[] { 3, 2, -1, 0 }, 2)]      // the first missing name
        [InlineData(new[] { 1, 3, 0 }, 1)]          // written before an earlier-numbered full file
        [InlineData(new[] { 5, 4, 3, 2, 1 }, 0)]    // every file full and newer than the one before
        public void OpensTheFileTheRulesChoose(int[] hoursAgo, int expected)
        {
            Directory.CreateDirectory(Folder);
            for (var i = 0; i < hoursAgo.Length; i++)
            {
                // -1 leaves that name missing.
                if (hoursAgo[i] < 0) continue;

                File.WriteAllText(TraceFile(i), "earlier" + Environment.NewLine);
                if (hoursAgo[i] > 0)
                {
                    // Pads past the earlier line with zero bytes up to exactly the limit. The time
                    // is set after the stream is disposed, so its writes are finished first.
                    using (var file = File.OpenWrite(TraceFile(i))) file.SetLength(MaxFileSize);
                    File.SetLastWriteTime(TraceFile(i), DateTime.Now.AddHours(-hoursAgo[i]));
                }
            }

            new FileTrace(relativePath).Close();

            for (var i = 0; i < MaxFileCount; i++)
            {
                var text = File.Exists(TraceFile(i)) ? File.ReadAllText(TraceFile(i)) : "";

                // Only the expected name may hold a header, and a missing file reads as empty
                // text.
                Assert.Equal(i == expected, text.Contains("START OF TRACE"));
            }
            // A file below the limit is appended to and keeps its earlier line, while a chosen
            // full file is truncated, so its text starts with the header.
            var appended = hoursAgo[expected] == 0;
            Assert.StartsWith((appended ? "earlier" + Environment.NewLine : "") + "START OF TRACE", File.ReadAllText(TraceFile(expected)));
        }

        [Fact]
        public void DropsMessagesPastTheQueueLimitAndMarksTheLossOnce()
        {
            // Each message is also written to the console; with that discarded, the caller surely
            // outruns the writer, which sleeps once it has caught up.
            Console.SetOut(TextWriter.Null);

            var trace = new FileTrace(relativePath);
            trace.Trace("caught up");
            // Waiting until this line is written lets the writer sleep with an empty queue, so the
            // flood fills the queue instead of being drained as it arrives.
            WaitFor(": caught up");
            for (var i = 0; i < 1500; i++) trace.Trace("flood " + i);
            // Tracing again only after the marker is in the file keeps the next message from being
            // counted as lost too.
            WaitFor("TRACE LOST");
            trace.Trace("after the loss");
            trace.Close();

            var lines = File.ReadAllLines(TraceFile(0));
            var lost = Array.IndexOf(lines, "TRACE LOST");
            // Before the marker come caught up and then flood 0 to flood 999. So the queue held
            // 1000 messages, and the remaining 500 were dropped behind a single TRACE LOST line.
            Assert.EndsWith(": caught up", lines[lost - 1001]);
            Assert.EndsWith(": flood 0", lines[lost - 1000]);
            Assert.EndsWith(": flood 999", lines[lost - 1]);
            Assert.EndsWith(": after the loss", lines[lost + 1]);
            Assert.Equal("END OF TRACE", lines[lost + 2]);
        }
    }
}
