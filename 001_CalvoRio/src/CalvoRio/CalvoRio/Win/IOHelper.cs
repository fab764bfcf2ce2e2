/*
 * Static file-system helpers cover reading a file as text or Base64, overwriting a file with text,
 * creating and clearing directory trees, and packing files or folders into a zip archive. Zipping
 * runs through zipFiles, which retries ZipFileCompress up to three times. ZipFileCompress opens
 * the archive stream and passes each existing input to the recursive ZipCompress, which writes one
 * entry per file. The read helpers log and return null on failure. writeFile, CreateDirectory and
 * DeleteDirectory let exceptions reach the caller, while CleanDirectory logs them instead.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using CalvoRio.Logging;

namespace CalvoRio
{
    /// <summary>
    /// 文件操作助手类
    /// </summary>
    public class IOHelper
    {

        /// <summary>
        /// 读取一个文件
        /// </summary>
        public static string readFile(string path)
        {
            try
            {
                // Returns the whole file as text decoded by StreamReader's default (UTF-8 unless a
                // byte-order mark says otherwise), or null after logging if opening or reading
                // throws; FileMode.Open sends a missing file to the catch rather than creating it.
                FileStream aFile = new FileStream(path, FileMode.Open);
                StreamReader sr = new StreamReader(aFile);
                string str = sr.ReadToEnd();
                sr.Close();
                aFile.Close();
                return str;
            }
            catch (Exception ex)
            {
                OutLog.warn("[IOHelper][readFile] path:" + path);
                OutLog.warn("[IOHelper][readFile] error:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 保存一个文件
        /// </summary>
        public static void writeFile(string fileUrl, string data)
        {
            FileStream fl = null;
            StreamWriter sw = null;
            try
            {
                // FileMode.Create truncates an existing file or creates a new one, so data
                // replaces the previous content entirely; errors propagate to the caller after the
                // finally block closes whichever streams were opened.
                fl = new FileStream(fileUrl, FileMode.Create);
                sw = new StreamWriter(fl);
                sw.Write(data);
                sw.Flush();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (sw != null) sw.Close();
                if (fl != null) fl.Close();
            }
        }

        /// <summary>
        /// 创建文件目录
        /// @param path 创建目录
        /// </summary>
        public static void CreateDirectory(string path)
        {
            // Missing ancestors are created first by recursing on the parent until an existing
            // directory is reached, then this directory is created; an existing path returns
            // without doing anything.
            DirectoryInfo f = new DirectoryInfo(path);
            if (!f.Exists)
            {
                //判断其父目录是否存在,如果不存在,创建父目录
                if (!f.Parent.Exists)
                {
                    CreateDirectory(f.Parent.FullName);
                }
                f.Create();
            }
        }

        /// <summary>
        /// 清空目录文件(除去它本身)
        /// </summary>
        public static void CleanDirectory(string dir,bool isDeleteParent = true)
        {

            try
            {
                // The directory's own attributes are reset before anything is deleted; for a
                // directory that does not exist these calls throw, and the catch logs the message
                // and returns.
                DirectoryInfo dirinfo = new DirectoryInfo(dir);
                dirinfo.Attributes = 0;
                File.SetAttributes(dir, FileAttributes.Normal);
                if (Directory.Exists(dir))
                {
                    foreach (string childdir in Directory.GetFileSystemEntries(dir))
                    {
                        if (File.Exists(childdir))
                        {
                            File.Delete(childdir);
                        }
                        else
                        {
                            // The recursive call uses the default isDeleteParent, so every
                            // subdirectory is emptied and removed, and only the top directory
                            // survives when the flag is false. Each level has its own try/catch,
                            // so a failure inside a subdirectory is logged there and the parent
                            // goes on with its remaining entries.
                            CleanDirectory(childdir);
                        }
                    }
                    if(isDeleteParent)Directory.Delete(dir);
                }
            }
            catch (Exception ex)
            {
                OutLog.warn(ex.Message);
            }
        }

        /// <summary>
        /// zip压缩处理
        /// </summary>
        /// <param name="strFile"></param>      
        /// <param name="outstream"></param>       
        /// <param name="staticFile"></param>        
        public static void ZipCompress(string strFile, ZipOutputStream outstream, string staticFile)
        {


            Crc32 crc32 = new Crc32();

            // Directories are walked recursively and add no entries of their own, so an empty
            // folder does not appear in the archive; the same staticFile is passed down so every
            // entry name is cut against the same root.
            if (Directory.Exists(strFile))//path，代表一个目录路径如“d:test”。
            {

                string[] fileTree = Directory.GetFileSystemEntries(strFile);
                foreach (string file in fileTree)
                    ZipCompress(file, outstream, staticFile);

            }
            else   // 否则直接压缩文件

            {
                //打开压缩文件            
                FileStream fileStream = new FileStream(strFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                // The whole file is read into memory in one Read call, and that buffer also feeds
                // the CRC that must be set on the entry before PutNextEntry.
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);

                // The entry name is strFile after the position of staticFile's last separator.
                // With staticFile "d:\test\" (last separator at index 7) and strFile
                // "d:\test\a\b.txt", the name is "a\b.txt". When ZipFileCompress passes the input
                // path itself, a file "d:\test\b.txt" becomes "b.txt" and a folder "d:\test" gives
                // names such as "test\a\b.txt".
                string tempFile = strFile.Substring(staticFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                ZipEntry entry = new ZipEntry(tempFile);

                // Entries are stamped with the current time, not with the file's modification
                // time.
                entry.DateTime = System.DateTime.Now;
                entry.Size = fileStream.Length;

                fileStream.Close();

                crc32.Reset();

                crc32.Update(buffer);

                entry.Crc = crc32.Value;

                outstream.PutNextEntry(entry);

                outstream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Returns true for an existing directory or an existing file, which lets ZipFileCompress
        /// accept both kinds of input.
        /// </summary>
        public static bool FileExists(string path)
        {
            if (System.IO.Directory.Exists(path))
                return true;

            if (System.IO.File.Exists(path))
                return true;

            return false;
        }
        public static bool zipFiles(string[] strFiles, string strZip, string staticFile = null)
        {
            // fc counts failed attempts, whether ZipFileCompress returned false or threw, and each
            // failure is followed by a 500 ms pause. Success sets fc to 4 to leave the loop, so
            // the final check maps exactly three failures to false and anything else to true. Each
            // attempt rebuilds strZip from scratch.
            int fc = 0;
            while (fc < 3)
            {
                try
                {
                    bool ret = ZipFileCompress(strFiles, strZip, staticFile);
                    if (!ret)
                    {
                        fc++;
                        System.Threading.Thread.Sleep(500);
                        OutLog.info("[zipFiles]zip compress fail count" + fc);
                    }
                    else
                    {
                        fc = 4;
                    }
                }
                catch (Exception)
                {
                    fc++;
                    System.Threading.Thread.Sleep(500);
                    OutLog.info("[zipFiles]zip compress error count" + fc);
                }
            }
            if (fc == 3) return false; else return true;
        }
        /// <summary>
        /// 创建zip压缩包  
        /// </summary>
        /// <param name="strFiles">需打包的文件组</param>
        /// <param name="strZip">打包后zip文件名称1.zip</param>
        /// <param name="staticFile">根目录，如"d:\test\"</param>
        /// <returns></returns>
        public static bool ZipFileCompress(string[] strFiles, string strZip, string staticFile = null)
        {
            // File.Create first creates or empties strZip, because File.OpenWrite on its own would
            // leave the tail of a longer older file after the new archive.
            File.Create(strZip).Close();
            ZipOutputStream s = new ZipOutputStream(File.OpenWrite(strZip));
            try
            {
                // 9 is the highest compression level the stream accepts.
                s.SetLevel(9);

                foreach (string path in strFiles)
                {
                    // Null entries and paths that are neither a file nor a directory are skipped
                    // silently, so an array of only missing paths still yields an archive with no
                    // entries and a true result.
                    if (path != null && FileExists(path))
                    {
                        ZipCompress(path, s, staticFile == null ? path : staticFile);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                OutLog.info("[ZipFileCompress] error: " + e.Message);
                return false;
            }
            finally
            {

                //  最后千万不要忘了结束，否则前功尽弃
                s.Finish();
                s.Close();
            }
        }

        public static string ReadFileViaBase64Str(string path)
        {
            try
            {
                // Reads the file as raw bytes and returns them Base64-encoded, so binary content
                // survives; like readFile, it logs and returns null on any failure.
                FileStream aFile = new FileStream(path, FileMode.Open);
                byte[] fileData = new byte[aFile.Length];
                aFile.Read(fileData, 0, fileData.Length);
                string d = Convert.ToBase64String(fileData);
                aFile.Close();
                return d;
            }
            catch (Exception ex)
            {
                OutLog.warn("[IOHelper][ReadFileViaBase64Str] path:" + path);
                OutLog.warn("[IOHelper][ReadFileViaBase64Str] error:" + ex.Message);
            }
            return null;
        }

        public static void DeleteDirectory(string path)
        {
            // Delete(true) removes the directory with all its contents; unlike CleanDirectory
            // nothing is caught, so a missing or locked path throws to the caller.
            DirectoryInfo pathInfo = new DirectoryInfo(path);
            pathInfo.Delete(true);
        }
    }
}
