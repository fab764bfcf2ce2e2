namespace CalvoRio.Model
{
    /// <summary>
    /// 上传到OSS的文件信息
    /// </summary>
    public class UploadFileInfo
    {
        public string file_type { get; set; }

        /// <summary>
        /// OSS上的对象名
        /// </summary>
        public string file_url { get; set; }
    }
}
