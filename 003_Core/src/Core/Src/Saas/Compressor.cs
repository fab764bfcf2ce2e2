/*
 * Zips a single file into one top-level entry named after the file, and extracts a whole zip into
 * a folder with SharpZipLib's FastZip. Failures are not caught here.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Core.Src.Saas
{
    /// <summary>
    /// zip 压缩与解压
    /// </summary>
    public class Compressor
    {
        public static void CompressFileZip(string file_FilePath, string zip_FilePath)
        {
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zip_FilePath)))
            {
                // Only the file name is stored, so the file's directory path does not appear in
                // the entry.
                zipStream.PutNextEntry(new ZipEntry(Path.GetFileName(file_FilePath)));
                using (FileStream fs = File.OpenRead(file_FilePath))
                {
                    fs.CopyTo(zipStream);
                }
                zipStream.CloseEntry();
            }
        }

        public static void DecompressZip(string zip_FilePath, string folderPath)
        {
            // A null file filter extracts every entry.
            new FastZip().ExtractZip(zip_FilePath, folderPath, null);
        }
    }
}
