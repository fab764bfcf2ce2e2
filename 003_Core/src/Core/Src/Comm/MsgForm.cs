/*
 * Shows a small waiting window while a background operation on a Group runs, and closes it once
 * the group's state reaches the state that marks that operation as done. The constructor picks the
 * prompt text's resource tag from the form type, stores the caller's main task and its
 * cancellation source, and starts a check task that polls the group state. When the check task
 * sees the target state, it waits for the window handle, logs, and marshals DisposeForm onto the
 * UI thread. Closing the form cancels the check task, and on an application exit it also cancels
 * the main task.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Core.Src.Log;
using Core.Src.Support;

namespace Core.Src.Comm;

public class MsgForm : Form
{
    /// <summary>
    /// Lets the check task pass DisposeForm to Control.Invoke so the form is closed on the UI
    /// thread.
    /// </summary>
    public delegate void DisposeDel();

    public MsgFormTypeEnum mMsgFormTypeEnum;

    public Group mGroup;

    /// <summary>
    /// Belongs to the caller's operation. It is cancelled only from MsgForm_FormClosed, when the
    /// close reason is ApplicationExitCall.
    /// </summary>
    public CancellationTokenSource mMain_CancelTokenSource;

    public Task mMain_Task;

    public CancellationTokenSource mCheck_CancelTokenSource;

    public Task mCheck_Task;

    /// <summary>
    /// Time of the last state log line written by Loop4Check. It limits logging to once per 5000
    /// ms.
    /// </summary>
    public DateTime mLast_Time2Log;

    private Label PromptLabel;

    private System.ComponentModel.IContainer components = null;

    public MsgForm(MsgFormTypeEnum _type, Group _group, CancellationTokenSource _main_CancelTokenSource, Task _main_Task)
    {
        InitializeComponent();
        base.StartPosition = FormStartPosition.CenterScreen;
        base.Tag = string.Format("rsid:{0}", SupportUniversal.GetTagFromPropertyName("mMsgForm_Wait_Text"));
        string propertyName = "";
        // Each form type maps to its own prompt resource tag. The form's own tag is set to the
        // wait text for every type.
        if (_type == MsgFormTypeEnum.Ps_Display)
        {
            propertyName = "mMsgForm_PromptLabel_PsDisplay_Text";
        }
        else if (_type == MsgFormTypeEnum.Ps_Read)
        {
            propertyName = "mMsgForm_PromptLabel_PsRead_Text";
        }
        else if (_type == MsgFormTypeEnum.Ps_Load)
        {
            propertyName = "mMsgForm_PromptLabel_PsLoad_Text";
        }
        else if (_type == MsgFormTypeEnum.Ps_Rotate)
        {
            propertyName = "mMsgForm_PromptLabel_PsRotate_Text";
        }
        else if (_type == MsgFormTypeEnum.SliceDxfs_GenCombine)
        {
            propertyName = "mMsgForm_PromptLabel_SliceDxfsGenCombine_Text";
        }
        else if (_type == MsgFormTypeEnum.Auto_Draw)
        {
            propertyName = "mMsgForm_PromptLabel_AutoDraw_Text";
        }
        PromptLabel.Tag = string.Format("rsid:{0}", SupportUniversal.GetTagFromPropertyName(propertyName));
        mMsgFormTypeEnum = _type;
        mGroup = _group;
        mMain_CancelTokenSource = _main_CancelTokenSource;
        mMain_Task = _main_Task;
        // The check task is created and started here, before the form is shown. Its window handle
        // may not exist yet, which is why Loop4Check waits for IsHandleCreated.
        mCheck_CancelTokenSource = new CancellationTokenSource();
        mCheck_Task = new Task(Loop4Check, mCheck_CancelTokenSource.Token);
        mLast_Time2Log = DateTime.Now;
        mCheck_Task.Start();
    }

    /// <summary>
    /// Polls the group state until it matches the target for this form type. Each type sleeps a
    /// different interval, from 1000 ms for Ps_Display up to 1500 ms for Auto_Draw.
    /// </summary>
    public void Loop4Check()
    {
        while (true)
        {
            DateTime now = DateTime.Now;
            // Logging happens only on a pass at least 5 s after the last one. With Ps_Display's
            // 1000 ms sleep, that is about every fifth pass.
            if ((now - mLast_Time2Log).TotalMilliseconds >= 5000.0)
            {
                mLast_Time2Log = now;
                List<string> _contents = new List<string>
                {
                    string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
                    string.Format("Loop4Check() mState:{0}", mGroup.mState.GetState().ToString())
                };
                UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, _contents);
            }
            if (mCheck_CancelTokenSource.IsCancellationRequested)
            {
                // A cancelled check returns without closing the form.
                return;
            }
            if (mMsgFormTypeEnum == MsgFormTypeEnum.Ps_Display)
            {
                if (mGroup.mState.IsEuqalTo(StateEnum.PsPart_Displayed))
                {
                    break;
                }
                Thread.Sleep(1000);
                continue;
            }
            if (mMsgFormTypeEnum == MsgFormTypeEnum.Ps_Read)
            {
                // Reading counts as finished once the state has reached any of the read, loading
                // or loaded states, so a state that has already moved past PsWhole_Read still ends
                // the wait.
                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Read) || mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loading) || mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loaded))
                {
                    break;
                }
                Thread.Sleep(1100);
                continue;
            }
            if (mMsgFormTypeEnum == MsgFormTypeEnum.Ps_Load)
            {
                if (mGroup.mState.IsEuqalTo(StateEnum.PsWhole_Loaded))
                {
                    break;
                }
                Thread.Sleep(1200);
                continue;
            }
            if (mMsgFormTypeEnum == MsgFormTypeEnum.Ps_Rotate)
            {
                if (mGroup.mState.IsEuqalTo(StateEnum.RotationMat_Got))
                {
                    break;
                }
                Thread.Sleep(1300);
                continue;
            }
            if (mMsgFormTypeEnum == MsgFormTypeEnum.SliceDxfs_GenCombine)
            {
                if (mGroup.mState.IsEuqalTo(StateEnum.SliceDxfs_Gened))
                {
                    break;
                }
                Thread.Sleep(1400);
                continue;
            }
            if (mMsgFormTypeEnum != MsgFormTypeEnum.Auto_Draw)
            {
                continue;
            }
            if (mGroup.mState.IsEuqalTo(StateEnum.Auto_LocalDrawed))
            {
                break;
            }
            Thread.Sleep(1500);
        }
        // Invoke needs a window handle, so this spins until the form has one.
        while (!base.IsHandleCreated)
        {
        }
        List<string> _contents2 = new List<string>
        {
            string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            string.Format("Loop4Check() Finish While() mState:{0}", mGroup.mState.GetState().ToString())
        };
        UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, _contents2);
        if (this != null)
        {
            Invoke(new DisposeDel(DisposeForm));
        }
    }

    /// <summary>
    /// When called from Loop4Check, the check task is still running inside Invoke. Its completion
    /// test therefore fails and it is not disposed here. The main task is disposed only if it has
    /// already finished.
    /// </summary>
    public void DisposeForm()
    {
        if (mCheck_Task != null && (mCheck_Task.IsCanceled || mCheck_Task.IsCompleted))
        {
            mCheck_Task.Dispose();
        }
        if (mMain_Task != null && (mMain_Task.IsCanceled || mMain_Task.IsCompleted))
        {
            mMain_Task.Dispose();
        }
        // Close raises FormClosed, which runs MsgForm_FormClosed.
        Close();
        List<string> _contents = new List<string>
        {
            string.Format("{0}____ThreadId: {1}", DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"), Thread.CurrentThread.ManagedThreadId),
            string.Format("    Close MsgForm:{0}", mMsgFormTypeEnum.ToString())
        };
        UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, _contents);
    }

    /// <summary>
    /// Cancels the check task if it is still running. The main task is cancelled only when the
    /// close came from Application.Exit, so other ways of closing leave the caller's operation
    /// running.
    /// </summary>
    private void MsgForm_FormClosed(object sender, FormClosedEventArgs e)
    {
        if (mCheck_Task != null && mCheck_Task.Status == TaskStatus.Running)
        {
            mCheck_CancelTokenSource.Cancel();
        }
        if (e.CloseReason == CloseReason.ApplicationExitCall)
        {
            if (mMain_Task != null && mMain_Task.Status == TaskStatus.Running)
            {
                mMain_CancelTokenSource.Cancel();
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the label and window layout and hooks FormClosed to MsgForm_FormClosed. The rsid tags
    /// set here are replaced in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MsgForm));
        PromptLabel = new System.Windows.Forms.Label();
        SuspendLayout();
        PromptLabel.AutoSize = true;
        PromptLabel.Font = new System.Drawing.Font("宋体", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
        PromptLabel.Location = new System.Drawing.Point(44, 46);
        PromptLabel.Name = "PromptLabel";
        PromptLabel.Size = new System.Drawing.Size(120, 16);
        PromptLabel.TabIndex = 0;
        PromptLabel.Tag = "rsid:MsgForm.PromptLabel.Text";
        PromptLabel.Text = "稍等一下......";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(558, 115);
        base.Controls.Add(PromptLabel);
        base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
        base.Name = "MsgForm";
        base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        base.Tag = "rsid:MsgForm.Text";
        base.Text = "警告";
        base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(MsgForm_FormClosed);
        ResumeLayout(performLayout: false);
        PerformLayout();
    }
}
