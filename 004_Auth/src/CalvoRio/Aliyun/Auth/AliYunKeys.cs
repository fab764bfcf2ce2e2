/*
 * Carries four credential strings, each publicly readable and settable, with no validation or
 * defaults.
 */
namespace CalvoRio.Aliyun.Auth
{
    public class AliYunKeys
    {
        public string accessKeyId { get; set; }

        public string accessKeySecret { get; set; }

        public string expiration { get; set; }

        public string securityToken { get; set; }
    }
}
