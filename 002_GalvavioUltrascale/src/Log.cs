/*
 * Writes tagged, timestamped lines to one shared log file, filtered by a configured level.
 * LogSettings holds the file path and level, and fills in a dated default path when a level other
 * than None is set with no path. Each public Log method compares the level from Settings.Log
 * against its own threshold, then passes a prefixed message to log. log opens the shared stream on
 * first use and then appends, flushing after every line.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Text;

namespace Galvavio.Ultrascale
{
    public class LogSettings
    {
        private string logFile;
        private LogLevel logLevel;

        public string LogFile
        {
            get { return logFile; }
            set { logFile = value; }
        }

        public LogLevel LogLevel
        {
            get { return logLevel; }
            set
            {
                logLevel = value;
                // The default is chosen only when the level is set, so a path assigned to LogFile
                // afterwards replaces it, while an empty path set later stays empty.
                if (logLevel != LogLevel.None && (logFile == null || logFile == ""))
                {
                    logFile = GetDefaultLogFile();
                }
            }
        }

        private string GetDefaultLogFile()
        {
            String folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            String exeName = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
            DateTime dt = DateTime.Now;
            // Builds the path under common application data as Galvavio\Log\ followed by the entry
            // executable's name, the year, then a zero-padded month and day, so a month of 3
            // becomes "-03".
            return String.Format("{0}\\Galvavio\\Log\\{1}{2}-{3,2:00}-{4,2:00}.log", folder, exeName, dt.Year, dt.Month, dt.Day);
        }

    }

    class Log
    {
        /// <summary>
        /// Opened once and then kept for the life of the process, so the path is read only at the
        /// first write, and later changes to LogFile do not move output.
        /// </summary>
        private static FileStream stm;

        public static void Error(String message)
        {
            // The enum values are compared by their order, so a configured level lets through
            // every message whose threshold it reaches.
            if (Settings.Log.LogLevel < LogLevel.Errors)
                return;
            log("ERR  :" + message);
        }

        public static void Error(Exception e)
        {
            if (Settings.Log.LogLevel < LogLevel.Errors)
                return;
            log("ERR  :" + e.ToString());
        }

        public static void Info(String message)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace)
                return;
            log("INFO :" + message);
        }

        public static void Info(String message, object p1)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace)
                return;
            log("INFO :" + String.Format(message, p1));
        }

        public static void Info(String message, object p1, object p2)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace)
                return;
            log("INFO :" + String.Format(message, p1, p2));
        }

        public static void Info(String message, object p1, object p2, object p3)
        {
            if (Settings.Log.LogLevel < LogLevel.AllExceptTrace)
                return;
            log("INFO :" + String.Format(message, p1, p2, p3));
        }

        public static void Warning(String message)
        {
            if (Settings.Log.LogLevel < LogLevel.ErrorsAndWarnings)
                return;
            log("WARN :" + message);
        }

        public static void Trace(String message)
        {
            if (Settings.Log.LogLevel < LogLevel.All)
                return;
            log("TRACE:" + message);
        }

        private static void log(String message)
        {
            try
            {
                lock (typeof(Log))
                {
                    // Creating the directory first lets the path point into a folder that does not
                    // exist yet; FileShare.Read | FileShare.Delete lets other processes read or
                    // remove the file while it is open.
                    if (stm == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Settings.Log.LogFile));
                        stm = new FileStream(Settings.Log.LogFile, FileMode.Append, FileAccess.Write,
                                                        FileShare.Read | FileShare.Delete, 1024, FileOptions.RandomAccess);
                    }
                }

                int pid = Process.GetCurrentProcess().Id;
                int tid = Thread.CurrentThread.ManagedThreadId;
                DateTime dt = DateTime.Now;
                // Pads the process and thread ids to width 4 and the time fields to two digits,
                // e.g. pid 812 becomes " 812".
                message = String.Format("{0,4}/{1,4}-{2,2:00}:{3,2:00}:{4,2:00} - {5}\r\n", pid, tid, dt.Hour, dt.Minute, dt.Second, message);

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message);

                lock (stm)
                {
                    // All threads share one stream, so seeking to the end inside the lock keeps
                    // each line whole and appended after the last one.
                    stm.Seek(0, SeekOrigin.End);
                    stm.Write(buffer, 0, buffer.Length);
                    stm.Flush();
                }
            }
            catch (Exception e)
            {
                // Any failure to open or write is rethrown wrapped with the file path, so logging
                // errors reach the caller instead of being lost.
                String newMessage = String.Format("An error has occuring while writing the log file '{0}'. Make sure that the path is accessible, or disable logging.\n{1}", Settings.Log.LogFile, e);
                throw new Exception(newMessage, e);
            }
        }
    }
}
