/*
 * Wraps a file-based ResourceManager that reads '<prefix>.<lang>.resources' from a folder, and
 * turns every failed lookup into an empty string. IgnoreCase lets keys match regardless of letter
 * case.
 */
using System;

using System.Resources;
using System.Threading;
using System.Globalization;

namespace Core.Src.MultiLang
{
    public sealed class RsrcUtil
    {
        ResourceManager mRsrcManager;

        public RsrcUtil(string _lang_FileNamePrefix, string _lang, string _lang_FolderPath)
        {
            InitRsrc(_lang_FileNamePrefix, _lang, _lang_FolderPath);
        }

        public string GetString(string key)
        {
            string str;

            try
            {
                str = mRsrcManager.GetString(key);
            }
            catch (Exception)
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// The constructor ignores this result. A missing file is not reported here; it shows up
        /// later as a failing lookup that GetString catches.
        /// </summary>
        private bool InitRsrc(string lang_FileNamePrefix, string lang, string lang_FolderPath)
        {
            bool flag = false;
            try
            {
                string lang_FileName = String.Format("{0}.{1}", lang_FileNamePrefix, lang);
                mRsrcManager = ResourceManager.CreateFileBasedResourceManager(lang_FileName, lang_FolderPath, null);
                mRsrcManager.IgnoreCase = true;
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Changes the culture only for the calling thread; an invalid culture name is caught and
        /// returns false.
        /// </summary>
        public bool SetCultureInfo(string lang)
        {
            var flag = false;

            try
            {
                var culture = new CultureInfo(lang);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }

            return flag;
        }
    }
}
