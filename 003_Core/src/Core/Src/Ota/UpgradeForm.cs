/*
 * Shows a dialog that checks the cloud OTA service for a newer build than GlobalConfig.mVersion,
 * displays its version and release notes, and on request downloads and installs it with msiexec.
 * Loading the form runs the check on a pool thread, stores any newer OtaInfo in RuntimeContext,
 * then calls LoadOtaInfo to fill the labels. The upgrade button starts Downloader_UpgradFile on
 * another pool thread; the downloader reports through OnLoad, which reveals the hidden progress
 * panel and moves the bar, and the returned installer path goes to OnLoadFinish. Every UI update
 * goes through a method that re-invokes itself on the form's thread when InvokeRequired is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Core.Src.Comm;
using Core.Src.Support;
using Newtonsoft.Json;
using CalvoRio.Saas;

namespace Core.Src.Ota{
    public class UpgradeForm : Form{
        #region 控件定义        
        private TableLayoutPanel UpgradeTableLayoutPanel1;
        private TableLayoutPanel UpgradeTableLayoutPanel2;
        private TableLayoutPanel UpgradeTableLayoutPanel3;
        private Label CurrentVersionLabel;
        private Label CurrentLabel;
        private TableLayoutPanel UpgradeTableLayoutPanel4;
        private Label LatestVersionLabel;
        private Label LatestLabel;
        private GroupBox DetailGroupBox;
        private TextBox DetailTextBox;
        private Button UpgradeBtn;
        private TableLayoutPanel ProgressTableLayoutPanel1;
        private ProgressBar ProgressBar;
        private TableLayoutPanel ProgressTableLayoutPanel2;
        private Label TitleLabel;
        private Label ProgressLabel;

        /// <summary>
        /// Static, so the most recently loaded form's value is shared by every instance; -1 until a
        /// form has loaded.
        /// </summary>
        public static int UpgradeForm_UIid = -1;
        #endregion

        public UpgradeForm(){
            InitializeComponent();
        }

        #region 添加 升级 业务逻辑
        private void UpgradeForm_Load(object sender, EventArgs e){
            // Records the managed id of the thread that raised Load, which is the form's UI
            // thread.
            UpgradeForm_UIid = global::System.Threading.Thread.CurrentThread.ManagedThreadId;

            CurrentVersionLabel.Text = GlobalConfig.mVersion;
            LatestVersionLabel.Text = "---";
            DetailTextBox.Text = "---";

            Func<String, Boolean> func = t => {
                OtaInfo otaInfo_CloudLatest = GetOtaInfo_CloudLatest();
                if (otaInfo_CloudLatest != null){
                    // Only a non-null result is stored, so a check that fails or finds nothing
                    // leaves any OtaInfo stored earlier in RuntimeContext in place.
                    RuntimeContext.GetInstance().mOtaInfo_CloudLatest = otaInfo_CloudLatest;
                }
                return true;
            };
            Task.Run(() => {
                Boolean result = func(null);
                // Runs after the check finishes on the same pool thread; LoadOtaInfo marshals
                // itself back to the UI thread.
                this.LoadOtaInfo();
            });
        }

        /// <summary>
        /// Set only by a general exception during the check; LoadOtaInfo uses it to tell "check
        /// failed" from "already latest".
        /// </summary>
        private String mCheckErrorMsg = null;

        // 获取 OtaInfo
        private OtaInfo GetOtaInfo_CloudLatest(){
            try{
                // 轮询 OTA 升级信息
                String relativeUrl = "/device/ota/pctd/check";
                var param = new Dictionary<String, String> {
                    { "device_sw_version", GlobalConfig.mVersion },
                    { "distribution_channel", GlobalConfig.mDistributionChannel }
                };
                String mExpireAt = GlobalConfig.mVersionCode;
                // mVersionCode is sent as check_value unless it equals this literal.
                if (!"BBBBBBBBBB".Equals(mExpireAt)){
                    param.Add("check_value", mExpireAt);
                }
                // Points ApiRequest at the dev-environment cloud URL before posting.
                ApiRequest.setCloudApiUrl(GlobalConfig.mDev_EnvCloudApiUrl);

                String result = ApiRequest.doPost(relativeUrl, param, false);
                OtaInfo otaInfo = JsonConvert.DeserializeObject<OtaInfo>(result);
                // The server's answer is returned only when NeedUpgrade reports its sw_version_no
                // as newer than the local version; otherwise the result is null.
                if (SupportFile.NeedUpgrade(otaInfo.sw_version_no, GlobalConfig.mVersion)){
                    return otaInfo;
                } else{
                    return null;
                }
            } catch (FromServerException fse){
                // A server-side error returns null without setting mCheckErrorMsg, so the form
                // shows "当前已是最新版本" rather than a failure.
                return null;
            } catch (Exception e){
                mCheckErrorMsg = e.Message;
                return null;
            }
        }

        private delegate void LoadOtaInfo_Delegate();
        private void LoadOtaInfo(){
            if (InvokeRequired){
                Invoke(new LoadOtaInfo_Delegate(LoadOtaInfo));
            } else{
                CurrentVersionLabel.Text = GlobalConfig.mVersion;
                if (RuntimeContext.GetInstance().mOtaInfo_CloudLatest != null){
                    UpgradeBtn.Enabled = true;
                    LatestVersionLabel.Text = RuntimeContext.GetInstance().mOtaInfo_CloudLatest.sw_version_no;
                    // Release notes carry literal backslash-n sequences; turning them into CRLF
                    // makes the multiline TextBox break lines.
                    DetailTextBox.Text = RuntimeContext.GetInstance().mOtaInfo_CloudLatest.release_notes.Replace("\\n", "\r\n");
                } else{
                    UpgradeBtn.Enabled = false;
                    // Label text: null message means already latest, any message means detection
                    // failed; the message itself goes into the detail box.
                    LatestVersionLabel.Text = mCheckErrorMsg == null ? "当前已是最新版本" : "版本检测失败";
                    DetailTextBox.Text = mCheckErrorMsg ?? "---";
                }
            }
        }

        private void UpgradeBtn_Click(object sender, EventArgs e){
            // Disabled at once so a second click cannot start another download while this one
            // runs.
            UpgradeBtn.Enabled = false;
            Func<String, String> func = t => {
                String errMsg = null;
                Downloader_UpgradFile downloader_UpgradFile = new Downloader_UpgradFile(OnLoad);
                Boolean rtnValue = downloader_UpgradFile.StartDownload(RuntimeContext.GetInstance().mOtaInfo_CloudLatest, ref errMsg);
                // Hides the progress panel once StartDownload returns, whether or not it
                // succeeded.
                EnableProgressForm(false);
                // The installer path is returned regardless of rtnValue; OnLoadFinish skips
                // installation only when it is null.
                return downloader_UpgradFile.mToDownloadExe_FilePath;
            };
            Task.Run(() => {
                String exe_FilePath = func(null);
                this.OnLoadFinish(exe_FilePath);
            });
        }

        /// <summary>
        /// Download progress callback from Downloader_UpgradFile; it may arrive on a non-UI thread,
        /// so each UI call below marshals itself.
        /// </summary>
        public void OnLoad(String taskId, int index, String state, int progress){
            // 通过创建实例时，初始化进度条不可见
            if (!ProgressTableLayoutPanel1.Visible){
                SetTitle($"升级包下载中");
                Func<String, Boolean> func = t => {
                    EnableProgressForm(true);
                    return true;
                };
                Task.Run(() => func(null));
            }
            UpdateProgress(progress);
        }

        private delegate void EnableProgressForm_Delegate(Boolean enable);
        private void EnableProgressForm(Boolean enable){
            if (this.InvokeRequired){
                this.Invoke(new EnableProgressForm_Delegate(EnableProgressForm), new object[] { enable });
            } else{
                if (enable){
                    ProgressTableLayoutPanel1.Visible = true;
                } else{
                    ProgressTableLayoutPanel1.Visible = false;
                }
            }
        }

        private delegate void OnLoadFinish_Delegate(String exe_FilePath);
        private void OnLoadFinish(String toDownloadExe_FilePath){
            if (InvokeRequired){
                Invoke(new OnLoadFinish_Delegate(OnLoadFinish), new object[] { toDownloadExe_FilePath });
            } else{
                // Re-enables the button after every download attempt, so the user can retry.
                UpgradeBtn.Enabled = true;
                if (toDownloadExe_FilePath != null){
                    try{
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        Process newProcess = new Process();
                        newProcess.StartInfo = startInfo;
                        newProcess.StartInfo.FileName = "msiexec";
                        // The path is quoted so spaces in it survive as one msiexec argument.
                        newProcess.StartInfo.Arguments = $"/i \"{toDownloadExe_FilePath}\"";
                        newProcess.StartInfo.Verb = "runas";
                        newProcess.StartInfo.UseShellExecute = false;
                        newProcess.StartInfo.CreateNoWindow = true;
                        newProcess.StartInfo.RedirectStandardOutput = true;
                        bool started = newProcess.Start();
                        // Runs on the UI thread: the form waits for msiexec to exit, then pauses
                        // two more seconds.
                        newProcess.WaitForExit();

                        Thread.Sleep(2000);
                    } catch (Exception e){
                        // Appends stack trace, source, message and path to exe.log in the log
                        // folder before telling the user the install failed.
                        using (System.IO.FileStream fs = new System.IO.FileStream(System.IO.Path.Combine(GlobalFixedConfig.mLog_FolderPath, "exe.log"), System.IO.FileMode.Append)){
                            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs)){
                                sw.Write($"安装失败\n" + e.StackTrace + "\n" + e.Source + "\n" + e.Message + "\n" + toDownloadExe_FilePath);
                            }
                        }
                        MessageBox.Show("安装失败");
                    }
                }
            }
        }

        public void SetTitle(String title){
            if (this.InvokeRequired){
                this.Invoke(new SetTitle_Delegate(SetTitle), title);
            } else{
                TitleLabel.Text = title;
            }
        }

        private delegate void SetTitle_Delegate(String title);

        public void UpdateProgress(int progress){
            if (this.InvokeRequired){
                this.Invoke(new UpdateProgress_Delegate(UpdateProgress), progress);
            } else{
                // Values outside 0–100 are ignored, e.g. -1 leaves both the bar and the "N%" label
                // unchanged, matching the bar's default 0–100 range.
                if (progress >= 0 && progress <= 100){
                    ProgressBar.Value = progress;
                    ProgressLabel.Text = $"{progress}%";
                }
            }
        }

        private delegate void UpdateProgress_Delegate(int progress);
        #endregion

        /// <summary>
        /// Disposes the designer component container, which stays null here, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing){
            if (disposing && (components != null)){
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;

        /// <summary>
        /// Builds the layout: a centred column of current version, latest version, release notes,
        /// the upgrade button and a progress panel that starts invisible and is shown only by
        /// OnLoad.
        /// </summary>
        private void InitializeComponent(){
            this.UpgradeTableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.UpgradeTableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.UpgradeTableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.CurrentLabel = new System.Windows.Forms.Label();
            this.CurrentVersionLabel = new System.Windows.Forms.Label();
            this.UpgradeTableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.LatestLabel = new System.Windows.Forms.Label();
            this.LatestVersionLabel = new System.Windows.Forms.Label();
            this.DetailGroupBox = new System.Windows.Forms.GroupBox();
            this.DetailTextBox = new System.Windows.Forms.TextBox();
            this.UpgradeBtn = new System.Windows.Forms.Button();
            this.ProgressTableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.ProgressTableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.UpgradeTableLayoutPanel1.SuspendLayout();
            this.UpgradeTableLayoutPanel2.SuspendLayout();
            this.UpgradeTableLayoutPanel3.SuspendLayout();
            this.UpgradeTableLayoutPanel4.SuspendLayout();
            this.DetailGroupBox.SuspendLayout();
            this.ProgressTableLayoutPanel1.SuspendLayout();
            this.ProgressTableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // UpgradeTableLayoutPanel1
            // 
            this.UpgradeTableLayoutPanel1.ColumnCount = 1;
            this.UpgradeTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.UpgradeTableLayoutPanel1.Controls.Add(this.UpgradeTableLayoutPanel2, 0, 0);
            this.UpgradeTableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpgradeTableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.UpgradeTableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.UpgradeTableLayoutPanel1.Name = "UpgradeTableLayoutPanel1";
            this.UpgradeTableLayoutPanel1.RowCount = 1;
            this.UpgradeTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.UpgradeTableLayoutPanel1.Size = new System.Drawing.Size(1142, 530);
            this.UpgradeTableLayoutPanel1.TabIndex = 0;
            // 
            // UpgradeTableLayoutPanel2
            // 
            this.UpgradeTableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.UpgradeTableLayoutPanel2.ColumnCount = 1;
            this.UpgradeTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.UpgradeTableLayoutPanel2.Controls.Add(this.UpgradeTableLayoutPanel3, 0, 0);
            this.UpgradeTableLayoutPanel2.Controls.Add(this.UpgradeTableLayoutPanel4, 0, 1);
            this.UpgradeTableLayoutPanel2.Controls.Add(this.DetailGroupBox, 0, 2);
            this.UpgradeTableLayoutPanel2.Controls.Add(this.UpgradeBtn, 0, 3);
            this.UpgradeTableLayoutPanel2.Controls.Add(this.ProgressTableLayoutPanel1, 0, 4);
            this.UpgradeTableLayoutPanel2.Location = new System.Drawing.Point(230, 2);
            this.UpgradeTableLayoutPanel2.Margin = new System.Windows.Forms.Padding(2);
            this.UpgradeTableLayoutPanel2.Name = "UpgradeTableLayoutPanel2";
            this.UpgradeTableLayoutPanel2.RowCount = 6;
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 266F));
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 64F));
            this.UpgradeTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.UpgradeTableLayoutPanel2.Size = new System.Drawing.Size(682, 526);
            this.UpgradeTableLayoutPanel2.TabIndex = 1;
            // 
            // UpgradeTableLayoutPanel3
            // 
            this.UpgradeTableLayoutPanel3.ColumnCount = 2;
            this.UpgradeTableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.UpgradeTableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.UpgradeTableLayoutPanel3.Controls.Add(this.CurrentLabel, 0, 0);
            this.UpgradeTableLayoutPanel3.Controls.Add(this.CurrentVersionLabel, 1, 0);
            this.UpgradeTableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpgradeTableLayoutPanel3.Location = new System.Drawing.Point(3, 2);
            this.UpgradeTableLayoutPanel3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UpgradeTableLayoutPanel3.Name = "UpgradeTableLayoutPanel3";
            this.UpgradeTableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.UpgradeTableLayoutPanel3.Size = new System.Drawing.Size(676, 50);
            this.UpgradeTableLayoutPanel3.TabIndex = 2;
            // 
            // CurrentLabel
            // 
            this.CurrentLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.CurrentLabel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CurrentLabel.Location = new System.Drawing.Point(7, 0);
            this.CurrentLabel.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.CurrentLabel.Name = "CurrentLabel";
            this.CurrentLabel.Size = new System.Drawing.Size(146, 50);
            this.CurrentLabel.TabIndex = 3;
            this.CurrentLabel.Tag = "rsid:Label.R10014";
            this.CurrentLabel.Text = "当前版本：";
            this.CurrentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CurrentVersionLabel
            // 
            this.CurrentVersionLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.CurrentVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CurrentVersionLabel.ForeColor = System.Drawing.Color.Blue;
            this.CurrentVersionLabel.Location = new System.Drawing.Point(209, 0);
            this.CurrentVersionLabel.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.CurrentVersionLabel.Name = "CurrentVersionLabel";
            this.CurrentVersionLabel.Size = new System.Drawing.Size(365, 50);
            this.CurrentVersionLabel.TabIndex = 4;
            this.CurrentVersionLabel.Text = "-";
            this.CurrentVersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UpgradeTableLayoutPanel4
            // 
            this.UpgradeTableLayoutPanel4.ColumnCount = 2;
            this.UpgradeTableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.UpgradeTableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.UpgradeTableLayoutPanel4.Controls.Add(this.LatestLabel, 0, 0);
            this.UpgradeTableLayoutPanel4.Controls.Add(this.LatestVersionLabel, 1, 0);
            this.UpgradeTableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpgradeTableLayoutPanel4.Location = new System.Drawing.Point(3, 56);
            this.UpgradeTableLayoutPanel4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UpgradeTableLayoutPanel4.Name = "UpgradeTableLayoutPanel4";
            this.UpgradeTableLayoutPanel4.RowCount = 1;
            this.UpgradeTableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.UpgradeTableLayoutPanel4.Size = new System.Drawing.Size(676, 50);
            this.UpgradeTableLayoutPanel4.TabIndex = 5;
            // 
            // LatestLabel
            // 
            this.LatestLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.LatestLabel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LatestLabel.Location = new System.Drawing.Point(7, 0);
            this.LatestLabel.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.LatestLabel.Name = "LatestLabel";
            this.LatestLabel.Size = new System.Drawing.Size(146, 50);
            this.LatestLabel.TabIndex = 6;
            this.LatestLabel.Tag = "rsid:Label.R10015";
            this.LatestLabel.Text = "最新版本：";
            this.LatestLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LatestVersionLabel
            // 
            this.LatestVersionLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.LatestVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LatestVersionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.LatestVersionLabel.Location = new System.Drawing.Point(209, 0);
            this.LatestVersionLabel.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.LatestVersionLabel.Name = "LatestVersionLabel";
            this.LatestVersionLabel.Size = new System.Drawing.Size(365, 50);
            this.LatestVersionLabel.TabIndex = 7;
            this.LatestVersionLabel.Text = "-";
            this.LatestVersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DetailGroupBox
            // 
            this.DetailGroupBox.Controls.Add(this.DetailTextBox);
            this.DetailGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DetailGroupBox.Location = new System.Drawing.Point(7, 114);
            this.DetailGroupBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.DetailGroupBox.Name = "DetailGroupBox";
            this.DetailGroupBox.Padding = new System.Windows.Forms.Padding(10);
            this.DetailGroupBox.Size = new System.Drawing.Size(668, 254);
            this.DetailGroupBox.TabIndex = 8;
            this.DetailGroupBox.TabStop = false;
            this.DetailGroupBox.Tag = "rsid:Label.R08043";
            this.DetailGroupBox.Text = "版本说明（Release Notes）";
            // 
            // DetailTextBox
            // 
            this.DetailTextBox.BackColor = System.Drawing.Color.White;
            this.DetailTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DetailTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailTextBox.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DetailTextBox.ForeColor = System.Drawing.Color.Gray;
            this.DetailTextBox.Location = new System.Drawing.Point(10, 27);
            this.DetailTextBox.Margin = new System.Windows.Forms.Padding(10);
            this.DetailTextBox.Multiline = true;
            this.DetailTextBox.Name = "DetailTextBox";
            this.DetailTextBox.ReadOnly = true;
            this.DetailTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DetailTextBox.Size = new System.Drawing.Size(648, 217);
            this.DetailTextBox.TabIndex = 9;
            this.DetailTextBox.TabStop = false;
            this.DetailTextBox.Text = "-";
            // 
            // UpgradeBtn
            // 
            this.UpgradeBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.UpgradeBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.UpgradeBtn.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.UpgradeBtn.Location = new System.Drawing.Point(240, 376);
            this.UpgradeBtn.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UpgradeBtn.MinimumSize = new System.Drawing.Size(2, 2);
            this.UpgradeBtn.Name = "UpgradeBtn";
            this.UpgradeBtn.Size = new System.Drawing.Size(202, 34);
            this.UpgradeBtn.TabIndex = 10;
            this.UpgradeBtn.Tag = "rsid:Label.R08044";
            this.UpgradeBtn.Text = "立即更新";
            this.UpgradeBtn.Click += new System.EventHandler(this.UpgradeBtn_Click);
            // 
            // ProgressTableLayoutPanel1
            // 
            this.ProgressTableLayoutPanel1.ColumnCount = 1;
            this.ProgressTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ProgressTableLayoutPanel1.Controls.Add(this.ProgressTableLayoutPanel2, 0, 0);
            this.ProgressTableLayoutPanel1.Controls.Add(this.ProgressBar, 0, 1);
            this.ProgressTableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgressTableLayoutPanel1.Location = new System.Drawing.Point(3, 430);
            this.ProgressTableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ProgressTableLayoutPanel1.Name = "ProgressTableLayoutPanel1";
            this.ProgressTableLayoutPanel1.RowCount = 2;
            this.ProgressTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.ProgressTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ProgressTableLayoutPanel1.Size = new System.Drawing.Size(676, 100);
            this.ProgressTableLayoutPanel1.TabIndex = 11;
            this.ProgressTableLayoutPanel1.Visible = false;
            // 
            // ProgressTableLayoutPanel2
            // 
            this.ProgressTableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressTableLayoutPanel2.ColumnCount = 2;
            this.ProgressTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ProgressTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ProgressTableLayoutPanel2.Controls.Add(this.TitleLabel, 0, 0);
            this.ProgressTableLayoutPanel2.Controls.Add(this.ProgressLabel, 1, 0);
            this.ProgressTableLayoutPanel2.Location = new System.Drawing.Point(7, 0);
            this.ProgressTableLayoutPanel2.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.ProgressTableLayoutPanel2.Name = "ProgressTableLayoutPanel2";
            this.ProgressTableLayoutPanel2.RowCount = 1;
            this.ProgressTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ProgressTableLayoutPanel2.Size = new System.Drawing.Size(667, 90);
            this.ProgressTableLayoutPanel2.TabIndex = 12;
            // 
            // TitleLabel
            // 
            this.TitleLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.Location = new System.Drawing.Point(7, 26);
            this.TitleLabel.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.TitleLabel.Size = new System.Drawing.Size(109, 25);
            this.TitleLabel.TabIndex = 13;
            this.TitleLabel.Text = "升级包下载中...";
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Location = new System.Drawing.Point(637, 29);
            this.ProgressLabel.Margin = new System.Windows.Forms.Padding(2, 0, 13, 0);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(17, 25);
            this.ProgressLabel.TabIndex = 14;
            this.ProgressLabel.Text = "0%";
            // 
            // ProgressBar
            // 
            this.ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressBar.Location = new System.Drawing.Point(7, 80);
            this.ProgressBar.Margin = new System.Windows.Forms.Padding(7, 0, 2, 0);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(667, 10);
            this.ProgressBar.TabIndex = 15;
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1142, 530);
            this.Controls.Add(this.UpgradeTableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UpgradeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Tag = "rsid:Label.R08045";
            this.Text = "版本检测与升级";
            this.Load += new System.EventHandler(this.UpgradeForm_Load);
            this.UpgradeTableLayoutPanel1.ResumeLayout(false);
            this.UpgradeTableLayoutPanel2.ResumeLayout(false);
            this.UpgradeTableLayoutPanel3.ResumeLayout(false);
            this.UpgradeTableLayoutPanel4.ResumeLayout(false);
            this.DetailGroupBox.ResumeLayout(false);
            this.DetailGroupBox.PerformLayout();
            this.ProgressTableLayoutPanel1.ResumeLayout(false);
            this.ProgressTableLayoutPanel2.ResumeLayout(false);
            this.ProgressTableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
