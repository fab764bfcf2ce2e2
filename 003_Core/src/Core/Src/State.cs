using Core.Src.Comm;
using Core.Src.Log;
using System;
using System.Collections.Generic;
using System.Threading;
using Encap = Core.Src.Encap;
using formMsg = System.Windows.Forms.MessageBox;

namespace Core.Src
{
    /// <summary>
    /// Tracks which step of the workflow has been reached. The Begin_ methods both check the stage
    /// for a ribbon command and move it forward or back.
    /// </summary>
    public class State
    {
        private StateEnum mStateEnum = StateEnum.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="State"/> class.
        /// 构造函数，初始化.
        /// </summary>
        public State()
        {
            mStateEnum = StateEnum.None;
        }

        /// <summary>
        /// Gets GetState the state.
        /// 辅助函数，获取 StateEnum 值.
        /// </summary>
        /// <returns>return mStateEnum value.</returns>
        public StateEnum GetState()
        {
            return mStateEnum;
        }

        /// <summary>
        /// Sets SetState the state.
        /// 辅助函数，SetState this.mStateEnum value.
        /// </summary>
        public void SetState(StateEnum stateEnum)
        {
            // Every transition is logged with a timestamp and thread id before the value changes,
            // including a move to the same state.
            List<string> logContentLst = new List<string>()
            {
                $"{DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff")}____ThreadId: {Thread.CurrentThread.ManagedThreadId}",
                $"{mStateEnum.ToString()}---->{stateEnum.ToString()}"
            };
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContentLst);

            this.mStateEnum = stateEnum;
            
        }

        /// <summary>
        /// Determines whether this instance is euqal to the specified stateEnum.
        /// 辅助函数，比较本类成员是否等于入参stateEnum.
        /// </summary>
        /// <param name="stateEnum">The state enum.</param>
        /// <returns>The bool.</returns>
        public bool IsEuqalTo(StateEnum stateEnum)
        {
            if (this.mStateEnum == stateEnum)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether this instance is determines the specified stateEnum.
        /// 辅助函数，判断本类成员是否相当或此之后，都算成功.
        /// </summary>
        /// <param name="stateEnum">The state enum.</param>
        /// <returns>The bool.</returns>
        public bool After(StateEnum stateEnum)
        {
            // This relies on the numeric order of StateEnum, so every stage declared later counts
            // as reached. Reordering the enum changes every check built on this.
            if (this.mStateEnum >= stateEnum)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Routes the begin_ slices select.
        /// 内容检验.
        /// 1）裁剪总图按钮是否点击执行成功.
        /// 2）修改按钮状态.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_SlicesSelect()
        {
            if (After(StateEnum.Ps_Rotated))
            {
                // Any stage from Ps_Rotated onward, including later ones, is sent back to
                // Slices_Selecting.
                SetState(StateEnum.Slices_Selecting);
                return true;
            }
            else
            {
                // The "$0" placeholder in the message template is replaced by the text of the
                // button that must be clicked first.
                _ = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_AfterClick_Text.Replace("$0", Encap.mEncap4Lang.mLangInfo.mCAD_RotateRibBtn_Text),
                                 Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                return false;
            }
        }

        /// <summary>
        /// Routes the slices select.
        /// 内容检验.
        /// 1）添加截面按钮是否点击执行成功.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_UpSet()
        {
            // This only checks the stage; the state is not changed here.
            if (After(StateEnum.Slices_Selecting))
            {
                return true;
            }
            else
            {
                string message = $"{Encap.mEncap4Lang.mLangInfo.mCAD_UpRibBtn_Text}";
                _ = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_AfterClick_Text.Replace("$0", message), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                return false;
            }
        }

        /// <summary>
        /// Routes the Begin_ confirm one.
        /// 内容检验.
        /// 1) 横、正、抬楼板至按钮是否点击执行成功.
        /// 2) 修改按钮状态.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_ConfirmOne()
        {
            if (After(StateEnum.Slices_Selecting))
            {
                // From SliceDxfs_Combined onward the state silently drops back to
                // Slices_Selecting. Stages between selecting and combined are left as they are.
                if (After(StateEnum.SliceDxfs_Combined))
                {
                    SetState(StateEnum.Slices_Selecting);
                }

                return true;
            }
            else
            {
                string message = $"{Encap.mEncap4Lang.mLangInfo.mCAD_LeftRibBtn_Text}\\{Encap.mEncap4Lang.mLangInfo.mCAD_FrontRibBtn_Text}\\{Encap.mEncap4Lang.mLangInfo.mCAD_UpRibBtn_Text}";
                _ = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_AfterClick_Text.Replace("$0", message), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                return false;
            }
        }

        /// <summary>
        /// Routes the Begin_ confirm all.
        /// 内容检验.
        /// 1) 横、正、抬楼板至按钮是否点击执行成功.
        /// 2) 修改按钮状态.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_ConfirmAll()
        {
            if (After(StateEnum.Slices_Selecting))
            {
                // Already at Slices_Selecting, nothing changes and the method returns true.
                if (IsEuqalTo(StateEnum.Slices_Selecting))
                {

                }
                else if (After(StateEnum.SliceDxfs_Combined))
                {
                    AcWinForms.DialogResult result = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_WhetherExecuteAgain_Text.Replace("$0", Encap.mEncap4Lang.mLangInfo.mCAD_ConfirmAllRibBtn_Text), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning,
                                                       AcWinForms.MessageBoxButtons.YesNo);
                    // Answering No keeps the later state, so the final check returns false.
                    if (result == AcWinForms.DialogResult.Yes)
                    {
                        SetState(StateEnum.Slices_Selecting);
                    }
                }
                else
                {
                    // Stages after Slices_Selecting but before SliceDxfs_Combined are refused with
                    // a not-finished message, and the state is kept.
                    _ = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_NotFinishLastOperation.Replace("$0", Encap.mEncap4Lang.mLangInfo.mCAD_ConfirmAllRibBtn_Text), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
                }
            }
            else
            {
                string message = $"{Encap.mEncap4Lang.mLangInfo.mCAD_LeftRibBtn_Text}\\{Encap.mEncap4Lang.mLangInfo.mCAD_FrontRibBtn_Text}\\{Encap.mEncap4Lang.mLangInfo.mCAD_UpRibBtn_Text}";
                _ = formMsg.Show(Encap.mEncap4Lang.mLangInfo.mMsgBox_AfterClick_Text.Replace("$0", message), Encap.mEncap4Lang.mLangInfo.mMsgBox_Warning);
            }

            // The result reflects only the state left by the branches above: true exactly when it
            // ends at Slices_Selecting.
            if (IsEuqalTo(StateEnum.Slices_Selecting))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Routes the Begin_ auto draw local.
        /// 内容检验.
        /// 1) 自动绘制按钮是否点击执行成功.
        /// 2) 修改按钮状态.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_AutoDrawLocal()
        {
            // Only the exact SliceDxfs_Combined stage is accepted, and a refusal shows no message.
            if (IsEuqalTo(StateEnum.SliceDxfs_Combined))
            {
                SetState(StateEnum.Auto_LocalDrawing);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Routes the Begin_ auto draw cloud.
        /// 内容检验.
        /// 1) 裁剪总图按钮是否点击执行成功.
        /// 2) 修改按钮状态.
        /// </summary>
        /// <returns>return int.</returns>
        public int Begin_AutoDrawCloud()
        {
            if (After(StateEnum.Ps_Rotated))
            {
                int ret = 0;
                // Returns 1 when exactly at Ps_Rotated, 0 when past it and -1 before it. Both
                // non-negative cases move to Auto_CloudDrawing.
                if (IsEuqalTo(StateEnum.Ps_Rotated))
                {
                    ret = 1;
                }
                else
                {
                    ret = 0;
                }
                SetState(StateEnum.Auto_CloudDrawing);
                return ret;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Routes the Begin_ auto dim.
        /// 内容检验.
        /// 1) 智能绘制楼板线按钮是否点击执行成功.
        /// 2) 修改按钮状态.
        /// </summary>
        /// <returns>return bool.</returns>
        public bool Begin_AutoDim()
        {
            // Only an exact finished local or cloud drawing allows dimensioning. Any other stage,
            // including Auto_Diming itself, is refused without a message.
            if (IsEuqalTo(StateEnum.Auto_LocalDrawed) || IsEuqalTo(StateEnum.Auto_CloudDrawed))
            {
                SetState(StateEnum.Auto_Diming);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
