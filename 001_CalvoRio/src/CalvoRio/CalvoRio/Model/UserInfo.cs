namespace CalvoRio.Model
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 企业号
        /// </summary>
        public string companyNo { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string account { get; set; }

        /// <summary>
        /// 密码(本地保存时为 LOCAL_PASSWORD_DES_KEY 加密后的密文)
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// 下次自动登录
        /// </summary>
        public bool autoLogin { get; set; }

        /// <summary>
        /// 云端会话id
        /// </summary>
        public string sessionId { get; set; }
    }
}
