/*
 * Appends timestamped INFO or WARN lines to a per-day log file in a Log folder beside this
 * assembly, creating the folder on each write.
 */
using System;
using System.IO;

namespace CalvoRio.Logging
{
    /// <summary>
    /// 日志: 写到 CalvoRio.dll 所在目录的 Log/CalvoRio_yyyyMMdd.log
    /// </summary>
    public class OutLog
    {
        private static readonly object locker = new object();

        public static void info(string msg)
        {
            write("INFO", msg);
        }

        public static void warn(string msg)
        {
            write("WARN", msg);
        }

        private static void write(string level, string msg)
        {
            string folderPath = Path.Combine(Path.GetDirectoryName(typeof(OutLog).Assembly.Location), "Log");
            // The date is read each time a message is written, so a message written after local
            // midnight goes to the next day's file.
            string filePath = Path.Combine(folderPath, string.Format("CalvoRio_{0:yyyyMMdd}.log", DateTime.Now));
            // The static lock serializes writers within this process, so lines from several
            // threads do not interleave. Other processes writing to the same file are not covered.
            lock (locker)
            {
                Directory.CreateDirectory(folderPath);
                File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, msg, Environment.NewLine));
            }
        }
    }
}
