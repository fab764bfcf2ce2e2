/*
 * Keeps the most recent UserInfo as JSON in a fixed-name file under a folder the caller chooses.
 * Saving creates that folder first, and loading reads the same path back.
 */
using System.IO;
using CalvoRio.Model;
using Newtonsoft.Json;

namespace CalvoRio.Helper
{
    /// <summary>
    /// 保存/读取最近一次登录的用户
    /// </summary>
    public class UserInfoHelper
    {
        private const string LAST_USER_FILE_NAME = "LastUserInfo.json";

        public static void saveUserInfo(UserInfo userInfo, string folderPath)
        {
            IOHelper.CreateDirectory(folderPath);
            IOHelper.writeFile(Path.Combine(folderPath, LAST_USER_FILE_NAME), JsonConvert.SerializeObject(userInfo));
        }

        /// <summary>
        /// 没有保存过用户时返回 null
        /// </summary>
        public static UserInfo getLastUserInfo(string folderPath)
        {
            string filePath = Path.Combine(folderPath, LAST_USER_FILE_NAME);
            if (!File.Exists(filePath))
            {
                return null;
            }
            // Malformed JSON throws from JsonConvert here, because nothing in this method catches
            // it.
            return JsonConvert.DeserializeObject<UserInfo>(IOHelper.readFile(filePath));
        }
    }
}
