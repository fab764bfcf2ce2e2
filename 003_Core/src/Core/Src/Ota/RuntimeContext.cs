/*
 * Holds one eagerly created RuntimeContext per process, reached through GetInstance. Its public
 * field keeps the newest cloud OtaInfo and stays null until something assigns it.
 */
using CalvoRio.Saas;

namespace Core.Src.Ota
{
    /// <summary>
    /// 运行时上下文：保存云端最新版本信息
    /// </summary>
    public class RuntimeContext
    {
        private static readonly RuntimeContext mInstance = new RuntimeContext();

        public OtaInfo mOtaInfo_CloudLatest = null;

        public static RuntimeContext GetInstance()
        {
            return mInstance;
        }
    }

    /// <summary>
    /// 校验信息，写入 verification.txt
    /// </summary>
    public class VerificationInfo
    {
    }
}
