// Stand-in for the Aliyun OSS SDK's OssException (Aliyun.OSS.Common): an error answer of the object store.
using System;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public string ErrorCode { get; private set; }

        public string RequestId { get; private set; }

        public string HostId { get; private set; }

        public OssException(string errorCode, string message, string requestId, string hostId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
            HostId = hostId;
        }
    }
}
