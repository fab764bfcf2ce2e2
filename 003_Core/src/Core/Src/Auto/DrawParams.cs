/*
 * Carries a task id and a group index, both set to default values when constructed.
 */
using Core.Src.Comm;

namespace Core.Src.Auto
{
    public class DrawParams
    {
        public string mTaskId;
        public int mGroupIndex;

        public DrawParams()
        {
            this.mTaskId = "";
            // The group index starts as whatever GlobalFixedConfig maps CodeEnum.Fail to.
            this.mGroupIndex = GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
        }

    }
}
