/*
 * Appends timestamped, indented entries to a log file shared by threads and processes.
 * AppendContents2LogFile4Share_ThreadSafe creates the file when needed, formats the entries with
 * FormatContents and writes them under a static lock.
 */
using Core.Src.MultiLang;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Core.Src.Log
{
    public class UniversalLogGenerator
    {
        private static readonly object mLogFileLock = new object();

        public static void CreateLogFile(string log_FilePath)
        {
            if (!File.Exists(log_FilePath))
            {
                FileStream fs = File.Create(log_FilePath);
                fs.Close();
            }
        }

        // 适合 多线程、多进程 共享 写log--文件流方式
        public static void AppendContents2LogFile4Share_ThreadSafe(string log_FilePath, List<string> contents4Format)
        {
            if (!File.Exists(log_FilePath))
            {
                CreateLogFile(log_FilePath);
            }

            if (File.Exists(log_FilePath))
            {
                string s4LogFile = FormatContents(contents4Format);
                s4LogFile += "\n";
                // Bytes are produced with Encoding.Default, so whatever reads the log must use the
                // same encoding.
                var b4LogFile = Encoding.Default.GetBytes(s4LogFile);
                // The static lock orders writes from threads in this process. FileShare.Write lets
                // other write handles stay open at the same time, and seeking to the end before
                // each write appends after whatever they have written.
                lock (mLogFileLock)
                {
                    using (FileStream fs = new FileStream(log_FilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                    {
                        fs.Seek(0, SeekOrigin.End);
                        fs.Write(b4LogFile, 0, b4LogFile.Length);
                        fs.Flush();
                    }
                }
            }
            else
            {
                // Reached only when the file still does not exist after the create attempt; the
                // path is shown as the message text and the localized string as the caption.
                MessageBox.Show(log_FilePath, Encap.mEncap4Lang.mLangInfo.mMsgBox_NotExistLog_Text);
            }
        }

        public static string FormatContents(List<string> contents4Format)
        {
            // Entries ["a","b"] become the timestamp line, then "        a" and "        b", each
            // ending in \n; the caller adds one more \n, which leaves a blank line between log
            // entries.
            string result = String.Format("{0}\n", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"));

            for (int i = 0; i < contents4Format.Count; i++)
            {
                result += String.Format("        {0}\n", contents4Format[i]);
            }

            return result;
        }

        public UniversalLogGenerator() { }
    }
}
