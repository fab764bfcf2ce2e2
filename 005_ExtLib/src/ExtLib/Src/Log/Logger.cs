/*
 * Sends log text to one file through the process-wide Trace listeners. InitTraceListener must run
 * first: it drops any existing listeners and adds a file listener only for a non-empty path, and
 * until then LogOut writes nothing. The list overload joins its lines and passes them to the
 * string overload.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;

namespace ExtLib.Src.Log
{
    /// <summary>
    /// 輸出
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// 初始化輸出Trace監聽器
        /// </summary>
        /// <param name="log_FilePath"></param>
        public static void InitTraceListener(string log_FilePath)
        {
            //清空所有監聽器
            Trace.Close();
            // After clearing, the count check below always passes, so each call leaves at most one
            // listener.
            Trace.Listeners.Clear();
            //自動刷新
            Trace.AutoFlush = true;

            // A null or empty path leaves no listener, which turns logging off.
            if (log_FilePath != null && log_FilePath != "" && Trace.Listeners.Count == 0)
            {
                // 創建一個輸出到檔案的Listener
                TextWriterTraceListener l = new TextWriterTraceListener(log_FilePath);
                // 將Listener添加到Trace的監聽器集合中
                Trace.Listeners.Add(l);
            }
        }

        /// <summary>
        /// 輸出Log
        /// </summary>
        /// <param name="msg"></param>
        public static void LogOut(string msg)
        {

            //無Listeners時不輸出
            if (Trace.Listeners.Count == 0) { return; }

            try
            {
                // A null message is written as an empty line.
                Trace.WriteLine(msg ?? "");

            }
            catch (Exception ee)
            {
                Trace.WriteLine(
                    String.Format("{0:yyyy-MM-dd_HH:mm:ss} LoggerError:\n{1}",
                    DateTime.Now,
                    ee));
            }
        }
        /// <summary>
        /// 輸出Log
        /// </summary>
        /// <param name="msgs"></param>
        public static void LogOut(List<string> msgs)
        {
            var message = "";
            for (int i = 0; i < msgs.Count; i++)
            {
                // For ["a","b"] this builds "a\nb\n", and WriteLine then adds one more line end;
                // an empty list logs an empty line.
                message += $"{msgs[i]}\n";
            }

            LogOut(message);
        }
    }
}
