/*
 * Declares configuration keys and task states; TaskStateEnum repeats names from CodeEnum, but as a
 * separate type it needs explicit conversion.
 */
using Core.Src.Comm;
using Newtonsoft.Json.Linq;
using System.Security.Policy;

namespace Core.Src.Saas
{            
    public enum AlyConfigEnum
    {
        AlyCadConfig,
        AlyCcsConfig,
        AlyUcl360Config,
        AlyUcl360DevConfig
    }

    public enum TaskStateEnum
    {        
        Pending, // 待运行
        Processing, // 运行中
        Finished, // 成功
        Cancelled, // 取消
        Illegal, // 任务非法
        Fail, // 失败
        ReLogin, // 重新登陆        
    }
    
}
