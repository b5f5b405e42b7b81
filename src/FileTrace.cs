/*
 * Records timestamped trace messages by echoing each to the console and queueing it for a
 * background thread that appends it to a rotating set of text files. Trace builds the stamped
 * line, and AddMessage puts it in a bounded queue under a lock. Writer drains that queue, flushing
 * each line and reopening a file when the size count reaches the limit. OpenFile chooses which
 * numbered file to use and points standard error at it, while CloseFile points standard error
 * back. Close must be called to stop the writer thread, which first drains the queued messages,
 * before the trailer is written and the file closed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace pelvovo.Common
{
    public class FileTrace : ITrace
    {
        /// <summary>
        /// Files are named prefix0.txt up to prefix4.txt, so OpenFile considers at most five of
        /// them.
        /// </summary>
        const int MaxFileCount = 5;
        const int MaxFileSize = 1024 * 1024;
        const int WriterSleepTime = 100;    // milliseconds
        /// <summary>
        /// Once this many messages are waiting, further ones are dropped and a TRACE LOST marker is
        /// written later.
        /// </summary>
        const int MaxMessageCount = 1000;

        string baseDirectory;
        TextWriter stream;
        TextWriter error;
        int size;
        Queue<string> queue;
        /// <summary>
        /// Set by Close; AddMessage then rejects new messages, and Writer returns once the queue is
        /// empty.
        /// </summary>
        bool closing;
        Thread writerThread;
        string filePrefix;
        /// <summary>
        /// Set when the queue was full; it blocks every further message until Writer finds the
        /// queue empty, writes the marker and clears it.
        /// </summary>
        bool traceLost;

        public FileTrace(string relativePath, string filePrefix = "trace")
        {
            // relativePath is appended with no separator, so it must bring its own leading one to
            // name a subfolder of the application data folder.
            baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + relativePath;

            stream = null;
            size = 0;

            this.filePrefix = filePrefix;
            error = Console.Error;
            // The file is opened and the header written before the writer thread starts, so the
            // header comes first in the file.
            OpenFile();
            WriteHeader();

            closing = false;
            traceLost = false;
            queue = new Queue<string>();
            writerThread = new Thread(Writer);
            writerThread.Start();
        }

        public void Close()
        {
            closing = true;
            // Join waits for Writer to empty the queue and return, so every accepted message
            // reaches the file before the trailer.
            writerThread.Join();
            writerThread = null;

            WriteTrailer();
            CloseFile();
        }

        public void Trace(string format, params object[] args)
        {
            Trace(string.Format(format, args));
        }

        public void Trace(string format, object arg0)
        {
            // Wrapping the argument in an array routes the call to the params overload rather than
            // back to this one.
            Trace(format, new object[] { arg0 });
        }

        public void Trace(string text)
        {
            var now = DateTime.Now;
            // Milliseconds are padded to three digits after the DateTime's default text, e.g. 7
            // becomes "007".
            var message = now + "." + now.Millisecond.ToString("d3") + ": " + text;

            Console.WriteLine(message);

            AddMessage(message);
        }

        void AddMessage(string text)
        {
            lock (queue)
            {
                if (!closing && !traceLost)     // Don't write trace after closing or if trace was lost before.
                {
                    // Example: with 1000 messages waiting, the 1001st is not queued but sets
                    // traceLost, and each later one is discarded until Writer clears the flag.
                    if (queue.Count < MaxMessageCount)
                    {
                        queue.Enqueue(text);
                    }
                    else
                    {
                        traceLost = true;       // Trace was lost
                    }
                }
            }
        }

        string GetNextMessage()
        {
            lock (queue)
            {
                string text = null;

                // For timing reason we got once here the empty list, so check it
                // just to be sure, this should be much safer than polling for
                // non empty lists.

                try
                {
                    if (queue.Count != 0) text = queue.Dequeue();
                }
                catch (InvalidOperationException) { }

                return text;
            }
        }

        /// <summary>
        /// Sleeps only when the queue is empty, so a backlog is written without pauses.
        /// </summary>
        void Writer()
        {
            while (true)
            {
                var text = GetNextMessage();

                if (text != null)
                {
                    if (stream != null)
                    {
                        try
                        {
                            stream.WriteLine(text);

                            stream.Flush();
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // size counts the characters of each message, without the line terminator, and
                    // OpenFile resets it to the opened file's length.
                    size += text.Length;

                    if (size >= MaxFileSize)
                    {
                        CloseFile();
                        OpenFile();
                    }
                }
                else
                {
                    // The marker is written only after the backlog has been drained, so it follows
                    // the messages that were kept.
                    if (traceLost)    // Trace messages were lost.
                    {
                        try
                        {
                            stream.WriteLine("TRACE LOST");
                            stream.Flush();
                        }
                        catch (Exception) { }

                        traceLost = false;
                    }

                    if (closing) return;

                    Thread.Sleep(WriterSleepTime);
                }
            }
        }

        void WriteHeader()
        {
            if (stream != null)
            {
                try
                {
                    stream.WriteLine("START OF TRACE");
                    stream.WriteLine(Assembly.GetExecutingAssembly());
                    stream.WriteLine(Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64bit" : ""));
                    stream.WriteLine("CLR " + Environment.Version);
                    stream.WriteLine(Environment.CommandLine);
                    stream.WriteLine("-");
                }
                catch (Exception) {}
            }
        }

        void WriteTrailer()
        {
            if (stream != null)
            {
                try
                {
                    stream.WriteLine("END OF TRACE");
                    stream.WriteLine("");
                }
                catch (Exception) {}
            }
        }

        void CloseFile()
        {
            if (stream != null)
            {
                // Standard error goes back to where it pointed before, so it never refers to a
                // closed file.
                Console.SetError(error);

                try
                {
                    stream.Close();
                }
                catch (Exception) {}

                stream.Dispose();
            }

            // Reset even when nothing was open, so a failed OpenFile leaves stream null and Writer
            // skips message writes.
            stream = null;
            size = 0;
        }

        void OpenFile()
        {
            CloseFile();

            try
            {
                if (!Directory.Exists(baseDirectory))
                {
                    Directory.CreateDirectory(baseDirectory);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Base directory for trace file could not be created.\n" + e.ToString());
                return;
            }

            // time holds the latest write time seen among full files; starting at MinValue means
            // the first full file is never chosen by age.
            var time = DateTime.MinValue;
            var path = baseDirectory + Path.DirectorySeparatorChar + filePrefix + "0.txt";
            var mode = FileMode.Create;

            // The first file under the limit is appended to, a missing file is created, and a full
            // file older than the newest full one before it is overwritten; e.g. prefix0 full at
            // 10:00 and prefix1 full at 9:00 recreates prefix1. If all five are full and each is
            // at least as new as the one before, prefix0.txt is recreated.
            for (var i = 0; i < MaxFileCount; i++)
            {
                try
                {
                    var other = baseDirectory + Path.DirectorySeparatorChar + filePrefix + i + ".txt";

                    if (File.Exists(other))
                    {
                        var info = new FileInfo(other);

                        if (info.Length < MaxFileSize)
                        {
                            // File isn't so big. Append to that file.

                            path = other;
                            mode = FileMode.Append;
                            break;
                        }
                        else if (info.LastWriteTime < time)
                        {
                            // File was written earlier. Use that file.

                            path = other;
                            mode = FileMode.Create;
                            break;
                        }
                        else
                        {
                            // File was written after
                            time = info.LastWriteTime;
                        }
                    }
                    else
                    {
                        path = other;
                        mode = FileMode.Create;
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error finding current trace file.\n" + e.ToString());
                    // A failure while scanning leaves stream null, so messages still reach the
                    // console but not a file.
                    return;
                }
            }

            try
            {
                var fileStream = new FileStream(path, mode);

                // Starts the size count from the existing length when appending, so rotation still
                // happens near the limit.
                size = (int)fileStream.Length;
                // Synchronized, so the writer thread and standard error share one lock.
                stream = TextWriter.Synchronized(new StreamWriter(fileStream));

                // Standard error is redirected into the current trace file and follows every
                // rotation until Close.
                Console.SetError(stream);
            }
            catch (Exception e)
            {
                Console.WriteLine("Trace file couldn't be opened.\n" + e.ToString());
            }
        }
    }
}
