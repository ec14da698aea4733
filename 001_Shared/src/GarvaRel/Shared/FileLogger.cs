/*
 * Buffers log text in a static StringBuilder shared by all instances and appends it to
 * GarvaRel.log in the documents folder once it passes 500 characters or a flush is requested.
 * Instance WriteLine queues each line on the thread pool, where it is written under fileLocker;
 * GetLog flushes and reads the file under the same lock. After every append Shorten checks the
 * size and, above 5 MB, rewrites the file as device info plus about the last 2.5 MB. A FileLogger
 * must be constructed before Write, since only the constructor creates the buffer.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GarvaRel.Shared
{
    public class FileLogger : IDisposable
    {
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880; Shorten compares the file length against it.
        /// </summary>
        private const int MaxLen = 5 * 1024 * 1024;
        private const int MaxLenBeforeFlush = 500;
        /// <summary>
        /// Each new FileLogger replaces this shared buffer, so any text still buffered at that
        /// moment is dropped.
        /// </summary>
        private static StringBuilder stringBuilder;
        /// <summary>
        /// Invoked with no arguments after Shorten rewrites the file; when null, nothing is
        /// notified.
        /// </summary>
        public static Action LogFileShortened;

        public FileLogger()
        {
            stringBuilder = new StringBuilder();
        }
        public void WriteLine(string line)
        {
            // Returns at once; the queued tasks may take the lock in a different order than the
            // calls, so lines from several threads are not guaranteed to stay in call order.
            Task.Run(() => { AsyncWriteLine(line); });
        }
        private void AsyncWriteLine(string line)
        {
            lock (fileLocker)
            {
                try
                {
                    Write(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Logging error: {0}", e);
                    Console.WriteLine(line);
                }
            }
        }

        public static async Task<string> SaveLogInPath()
        {
            string log = null;
            string filePath = Settings.Instance.AdminLogPath;

            if (OrganizationConnection.Instance != null && !string.IsNullOrEmpty(OrganizationConnection.Instance.User.UserId) && !string.IsNullOrEmpty(OrganizationConnection.Instance.Configuration.VpsId))
            {
                // For example admin.txt becomes admin_u7_v3.txt; the name stays unchanged unless
                // both ids are non-empty.
                filePath = filePath.Replace(".txt", "_" + OrganizationConnection.Instance.User.UserId + "_" + OrganizationConnection.Instance.Configuration.VpsId + ".txt");
            }

            await Task.Run(() =>
            {
                // GetLog flushes the buffer first, so pending text is included; a read failure
                // makes the error text the content.
                log = GetLog();
                try
                {
                    FileInfo fInfo = new FileInfo(filePath);
                    IFileManager iFileManager = DiContainer.Default.Resolve<IFileManager>();

                    // CreateText overwrites any existing file; the path is returned even when
                    // writing fails, because errors are only printed.
                    using (StreamWriter writer = fInfo.CreateText())
                    {
                        writer.Write(log);
                        writer.Close();
                        iFileManager.HandleNewFile(filePath);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
            return filePath;
        }

        public static void Clear()
        {
            try
            {
                File.Delete(LogFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        static void Log(string s)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(LogFile);
                using (StreamWriter dataOut = fileInfo.AppendText())
                {
                    dataOut.WriteLine(s);
                    dataOut.Flush();
                    dataOut.Close();
                }

                // The size is checked after the append, so the file can go past 5 MB by one write
                // before it is cut.
                Shorten(fileInfo);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static string GetLog()
        {
            lock (fileLocker)
            {
                // Flushing inside the lock makes pending text reach the file before it is read.
                Flush();
                string log;
                try
                {
                    using (StreamReader dataIn = File.OpenText(LogFile))
                    {
                        log = dataIn.ReadToEnd();
                        dataIn.Close();
                    }
                }
                catch (Exception e)
                {
                    log = "Error retrieving log: " + e;
                }
                return log;
            }
        }

        public static void Shorten()
        {
            Shorten(new FileInfo(LogFile));
        }

        public static void Shorten(FileInfo file)
        {
            try
            {
                if (file.Exists && file.Length > MaxLen)
                {
                    // GetLog takes fileLocker; when reached through Flush inside that lock, the
                    // same thread re-enters it, which the C# lock allows.
                    var shortLog = GetLog();
                    // Keeps text from the first newline at or after 2,621,440 characters before
                    // the end; for a 6,000,000-character log the search starts at index 3,378,560.
                    int i = shortLog.IndexOf("\n", shortLog.Length - 5 * 512 * 1024);
                    if (i < 0) // We may not even have the minimum amount of logs in the log file. !
                    {
                        i = shortLog.LastIndexOf("\n"); // At least keep log entries. 
                    }
                    if (i >= 0)
                    {
                        shortLog = "clipped..." + shortLog.Substring(i); // Stay below 2.5 Mb
                    }
                    // The file is deleted and recreated with a device info line first, then the
                    // kept tail prefixed with clipped...
                    Clear();
                    using (StreamWriter dataOut = File.AppendText(LogFile))
                    {
                        IDeviceUtils deviceUtils = DiContainer.Default.Resolve<IDeviceUtils>();
                        dataOut.WriteLine(deviceUtils.LogDeviceInfo());
                        dataOut.Write(shortLog);
                        dataOut.Flush();
                        dataOut.Close();
                    }
                    if (LogFileShortened != null) { LogFileShortened.Invoke(); }
                }
            }
            catch (Exception)
            {
                // Any failure while shortening deletes the whole log.
                Clear();
            }
        }

        public static void Write(string line)
        {
            stringBuilder.Append(line);
            if (stringBuilder.Length > MaxLenBeforeFlush)
            {
                Flush();
            }
        }

        public static void WriteLine()
        {
            Flush();
        }

        public static void Flush()
        {
            if (stringBuilder != null)
            {
                if (stringBuilder.Length == 0)
                {
                    return;
                }
                // The buffer is emptied before Log writes, so text whose write fails is not kept
                // for a retry.
                string content = stringBuilder.ToString();
                stringBuilder.Length = 0;
                Log(content);
            }
        }
        public void Dispose()
        {
            Flush();
        }

        /// <summary>
        /// Flushes any remaining buffered text when the object is collected without Dispose.
        /// </summary>
        ~FileLogger()
        {
            Flush();
        }

        static string LogFile = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/GarvaRel.log";

        private static object fileLocker = new object();
    }
}
