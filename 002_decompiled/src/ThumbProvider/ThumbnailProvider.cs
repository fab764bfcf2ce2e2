/*
 * Produces a PNG thumbnail of a file through the Windows Shell and returns it as a Base64 string.
 * It returns an empty string for a null or empty name, a Windows major version below 6, a shell
 * item that cannot be created, a folder, an item outside the file system, or any exception.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CollaborationInterop.Shell
{
    public static class ThumbnailProvider
    {
        public static string GetThumbnail(string fileName)
        {
            String encodedString = String.Empty;

            if (String.IsNullOrEmpty(fileName))
                return encodedString;

            if (System.Environment.OSVersion.Version.Major < 6) //Win7 = 6.1
                return encodedString;

            IShellItem2 psi;
            Guid iid = new Guid(ShellIIDGuid.IShellItem2);
            // A negative HRESULT means failure; returning here also skips the release in the
            // finally block, since no item exists.
            if (ShellNativeMethods.SHCreateItemFromParsingName(fileName, IntPtr.Zero, ref iid, out psi) < 0 || psi == null)
                return encodedString;

            try
            {
                ShellNativeMethods.ShellFileGetAttributesOptions options;
                psi.GetAttributes(ShellNativeMethods.ShellFileGetAttributesOptions.Folder |
                    ShellNativeMethods.ShellFileGetAttributesOptions.FileSystem, out options);

                ShellThumbnail thumbnail;
                // Only items that are not folders and do belong to the file system get a
                // thumbnail; for others the empty string is returned.
                if ((options & ShellNativeMethods.ShellFileGetAttributesOptions.Folder) == 0 &&
                    (options & ShellNativeMethods.ShellFileGetAttributesOptions.FileSystem) != 0)
                {
                    thumbnail = new ShellThumbnail(psi);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        thumbnail.Bitmap.Save(stream, ImageFormat.Png);
                        // The image is encoded as PNG into memory, and those bytes become the
                        // returned Base64 text.
                        encodedString = Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The COM item is released on every path once it has been created, including after
                // a swallowed exception.
                Marshal.ReleaseComObject(psi);
            }

            return encodedString;
        }
    }
}
