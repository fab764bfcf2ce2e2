/*
 * Shows a login window for a company number, account and password, then signs in against the
 * chosen cloud environment. The constructor builds the controls, resizes them to the screen, and
 * pre-fills fields from the in-memory user or the last saved user. Clicking the button disables
 * the form, checks the input, and runs the cloud login on a task. A continuation then reports the
 * result and, through Invoke on the form's thread, disposes the form on success or re-enables it
 * on failure. A successful login is saved to disk and stored in Encap.mUserInfo.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using CalvoRio.Helper;
using CalvoRio.Model;
using CalvoRio.Logging;

namespace Core.Src.Verify
{
    using Saas = CalvoRio.Saas;

    /// <summary>
    /// 登录界面
    /// </summary>
    public class LoginForm : Form
    {
        public delegate string CheckDel_Delegate(string companyNo, string account, string password, string cloudApiUrl, bool nextAuto);
        /// <summary>
        /// Delegate types used with Invoke so that DisposeForm and EnableForm run on the thread
        /// that owns the form.
        /// </summary>
        public delegate void DisposeFormDel();
        public delegate void EnableFormDel();

        private Label TitleLabel;
        private Label CompanyNoLabel;
        private TextBox CompanyNoTextBox;
        private Label AccountLabel;
        private TextBox AccountTextBox;
        private Label PasswordLabel;
        private TextBox PasswordTextBox;
        private Label CloudEnvLabel;
        private ComboBox CloudEnvComboBox;
        private CheckBox AutoLoginCheckBox;
        private Button LoginBtn;

        private PictureBox LogoPicBox;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first, because InitUI and InitUserInfo change controls it
        /// creates.
        /// </summary>
        public LoginForm()
        {
            InitializeComponent();
            InitUI();
            InitUserInfo();
        }

        /// <summary>
        /// Replaces the designer's fixed layout with one based on the working area of the screen
        /// that holds the form. Integer division truncates at each step: a 1920 px wide area gives
        /// width 1920/5*2 = 768 and height 768/7*5 = 545.
        /// </summary>
        public void InitUI()
        {
            int loginFormWidth = System.Windows.Forms.Screen.GetWorkingArea(this).Width / 5 * 2;
            int loginFormHeight = loginFormWidth / 7 * 5;
            this.ClientSize = new System.Drawing.Size(loginFormWidth, loginFormHeight);
            
            // With height 545, textHeight is 34 and the title is 170 wide, at x = 384 - 85 = 299
            // and y = 545/21 = 25.
            var textHeight = loginFormHeight / 16;
            var titleLabelWidth = textHeight * 5;
            var titleLabelX = loginFormWidth / 2 - titleLabelWidth / 2;
            var titleLabelY = loginFormHeight / 21;
            TitleLabel.Size = new System.Drawing.Size(titleLabelWidth, textHeight);
            TitleLabel.Location = new System.Drawing.Point(titleLabelX, titleLabelY);

            // Rows share a step of height/21 (25 at height 545), scaled by 7/2, 13/2, 19/2 and
            // 25/2, giving y = 87, 162, 237 and 312. Labels start at half the width and inputs at
            // three quarters of it.
            var labelHeight = loginFormHeight / 8;
            var labelX = loginFormWidth / 2;
            var labelY = loginFormHeight / 21;
            var textBoxHeight = loginFormHeight / 13;
            var textBoxWidth = loginFormWidth / 3;
            var textBoxX = loginFormWidth / 4 * 3;
            var textBoxY = loginFormHeight / 21;
            CompanyNoLabel.Size = new System.Drawing.Size(labelHeight * 10, labelHeight);
            CompanyNoLabel.Location = new System.Drawing.Point(labelX, labelY * 7 / 2);
            CompanyNoTextBox.Size = new System.Drawing.Size(textBoxWidth, textBoxHeight);
            CompanyNoTextBox.Location = new System.Drawing.Point(textBoxX, textBoxY * 7 / 2);
            AccountLabel.Size = new System.Drawing.Size(labelHeight * 10, labelHeight);
            AccountLabel.Location = new System.Drawing.Point(labelX, labelY * 13 / 2);
            AccountTextBox.Size = new System.Drawing.Size(textBoxWidth, textBoxHeight);
            AccountTextBox.Location = new System.Drawing.Point(textBoxX, textBoxY * 13 / 2);
            PasswordLabel.Size = new System.Drawing.Size(labelHeight * 10, labelHeight);
            PasswordLabel.Location = new System.Drawing.Point(labelX, labelY * 19 / 2);
            PasswordTextBox.Size = new System.Drawing.Size(textBoxWidth, textBoxHeight);
            PasswordTextBox.Location = new System.Drawing.Point(textBoxX, textBoxY * 19 / 2);
            CloudEnvLabel.Size = new System.Drawing.Size(labelHeight * 10, labelHeight);
            CloudEnvLabel.Location = new System.Drawing.Point(labelX, labelY * 25 / 2);
            CloudEnvComboBox.Size = new System.Drawing.Size(textBoxWidth, textBoxHeight);
            CloudEnvComboBox.Location = new System.Drawing.Point(textBoxX, textBoxY * 25 / 2);

            var itemHeight = loginFormHeight / 13;
            var itemWidth = itemHeight * 6;
            var itemX = loginFormWidth / 2 - itemWidth / 3;
            // The check box sits at 16 steps (400 at height 545) and the button at 18 steps (450),
            // both from the same x.
            var itemY = loginFormHeight / 21 * 16;
            AutoLoginCheckBox.Size = new System.Drawing.Size(itemWidth, itemHeight);
            AutoLoginCheckBox.Location = new System.Drawing.Point(itemX, itemY);
            
            var btnHeight = loginFormHeight / 13;
            var btnWidth = btnHeight * 3;
            var btnX = itemX;
            var btnY = loginFormHeight / 21 * 18;
            LoginBtn.Size = new System.Drawing.Size(btnWidth, btnHeight);
            LoginBtn.Location = new System.Drawing.Point(btnX, btnY);
        }

        /// <summary>
        /// The in-memory user from Encap takes priority. The saved file is used only when its
        /// autoLogin flag is set. Stored passwords use the local DES key, so they are decrypted
        /// here before being shown.
        /// </summary>
        public void InitUserInfo()
        {
            UserInfo info = Encap.mUserInfo;
            // The file is read even when the in-memory user exists and is then not used.
            UserInfo infoFile = UserInfoHelper.getLastUserInfo(Core.Src.Comm.GlobalFixedConfig.mRootDll_IsCoreDll_FolderPath);

            if (info != null) {
                CompanyNoTextBox.Text = info.companyNo;
                AccountTextBox.Text = info.account;
                string password = EncryptHelper.DesDecrypt(info.password, EncryptHelper.LOCAL_PASSWORD_DES_KEY);
                PasswordTextBox.Text = password;
                AutoLoginCheckBox.Checked = info.autoLogin;
                return;
            } else if (infoFile != null && infoFile.autoLogin) {
                CompanyNoTextBox.Text = infoFile.companyNo;
                AccountTextBox.Text = infoFile.account;
                string password = EncryptHelper.DesDecrypt(infoFile.password, EncryptHelper.LOCAL_PASSWORD_DES_KEY);
                PasswordTextBox.Text = password;
                AutoLoginCheckBox.Checked = infoFile.autoLogin;
                return;
            } else {
                CompanyNoTextBox.Text = null;
                AccountTextBox.Text = null;
                PasswordTextBox.Text = null;
                // A null selection here is replaced when LoginForm_Load later selects index 0.
                CloudEnvComboBox.SelectedItem = null;
                AutoLoginCheckBox.Checked = false;
                return;
            }
        }

        /// <summary>
        /// The form stays disabled until EnableForm, DisposeForm or a failed input check in
        /// LoginUnre changes that.
        /// </summary>
        private void LoginBtn_Click(object sender, EventArgs e)
        {
            base.Enabled = false;
            string companyNo = CompanyNoTextBox.Text;
            string account = AccountTextBox.Text;
            string password = PasswordTextBox.Text;
            
            // The environment stays null when nothing is selected, and LoginUnre treats that as
            // production.
            string cloudEnv = null;
            if (CloudEnvComboBox.SelectedItem != null) {
                cloudEnv = CloudEnvComboBox.SelectedItem.ToString();
            }
            bool nextAuto = AutoLoginCheckBox.Checked;
            
            LoginUnre(companyNo, account, password, cloudEnv, nextAuto);
        }

        /// <summary>
        /// 登录Unre
        /// </summary>
        /// <param name="companyNo">企业号</param>
        /// <param name="account">账号</param>
        /// <param name="password">密码</param>
        /// <param name="cloudEnv">云端环境</param>
        /// <param name="nextAuto">自动登录</param>
        public void LoginUnre(string companyNo, string account, string password, string cloudEnv, bool nextAuto){
            // Checks run in the order company number, account, password. Each one re-enables the
            // form before showing its message, because the click handler disabled it.
            if (string.IsNullOrEmpty(companyNo)) {
                base.Enabled = true;
                MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_Input_Text, Encap.mEncap4Lang.mLangInfo.mLoginForm_CompanyNoLabel_Text), Encap.mEncap4Lang.mLangInfo.mMsgBox_Error);
                return;
            }
            if (string.IsNullOrEmpty(account)) {
                base.Enabled = true;
                MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_Input_Text, Encap.mEncap4Lang.mLangInfo.mLoginForm_AccountLabel_Text), Encap.mEncap4Lang.mLangInfo.mMsgBox_Error);
                return;
            }
            if (string.IsNullOrEmpty(password)) {
                base.Enabled = true;
                MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_Input_Text, Encap.mEncap4Lang.mLangInfo.mLoginForm_PasswordLabel_Text), Encap.mEncap4Lang.mLangInfo.mMsgBox_Error);
                return;
            }
            OutLog.info("[loginUI][login] start");

            // The display text is matched against the localized item strings. Any text that
            // matches none of them, including null, falls back to the production URL.
            string cloudApiUrl = "";
            if (cloudEnv == Encap.mEncap4Lang.mLangInfo.mLoginForm_CloudEnvComboBox_Item0) {
                cloudApiUrl = Core.Src.Comm.GlobalConfig.mProd_EnvCloudApiUrl;
            } else if (cloudEnv == Encap.mEncap4Lang.mLangInfo.mLoginForm_CloudEnvComboBox_Item1) {
                cloudApiUrl = Core.Src.Comm.GlobalConfig.mDemo_EnvCloudApiUrl;
            } else if (cloudEnv == Encap.mEncap4Lang.mLangInfo.mLoginForm_CloudEnvComboBox_Item2) {
                cloudApiUrl = Core.Src.Comm.GlobalConfig.mDev_EnvCloudApiUrl;
            } else {
                cloudApiUrl = Core.Src.Comm.GlobalConfig.mProd_EnvCloudApiUrl;
            }

            // The task is created cold, and the continuation is attached before Start, so the
            // callback runs only after the check finishes. ContinueWith without a scheduler runs
            // the callback off the UI thread.
            Task<String> checkTask = new Task<String>(() => CheckComm_Func(companyNo, account, password, cloudApiUrl, nextAuto));
            Task fTask = checkTask.ContinueWith(CheckTask_Callback);
            checkTask.Start();
        }

        /// <summary>
        /// Runs on the task's thread. The password is encrypted with the cloud key to be sent, and
        /// with the local key to be stored, which is the key InitUserInfo decrypts with. The
        /// literal "success" is the sentinel that CheckComm_Callback tests. Any other return value
        /// is shown as the error text.
        /// </summary>
        private String CheckComm_Func(String companyNo, String account, String password, String cloudApiUrl, bool nextAuto) {
            String pwdEncrypt = EncryptHelper.DesEncrypt(password, EncryptHelper.CLOUD_PASSWORD_DES_KEY);
            Saas.CloudResult<UserInfo> resCloud = null;
            try {
                // The API URL is set through a static call before login, so it applies to that
                // shared request state rather than to this call alone.
                Saas.ApiRequest.setCloudApiUrl(cloudApiUrl);
                resCloud = Saas.ApiRequest.login(companyNo, pwdEncrypt, account);
            } catch (Exception e) {
                // Exceptions from the request become a failed result carrying the exception
                // message, so the continuation sees a normal string instead of a faulted task.
                resCloud = new Saas.CloudResult<UserInfo> { result = false, errorMsg = e.Message };
            }
            if (resCloud.result) {
                UserInfo userInfo = resCloud.data;
                string local_pwdEncrypt = EncryptHelper.DesEncrypt(password, EncryptHelper.LOCAL_PASSWORD_DES_KEY);
                userInfo.password = local_pwdEncrypt;
                userInfo.autoLogin = nextAuto;
                
                // The saved file is what InitUserInfo reads back on the next start.
                // Encap.mUserInfo is what it prefers while the process runs.
                UserInfoHelper.saveUserInfo(userInfo, Core.Src.Comm.GlobalFixedConfig.mRootDll_IsCoreDll_FolderPath);
                Encap.mUserInfo = userInfo;
                return "success";
            } else {
                MessageBox.Show(string.Format("companyNo:{0}\naccount:{1}\ncloudApiUrl:{2}\nnextAuto:{3}\nres.result:{4}\nres.data:{5}\n", companyNo, account, cloudApiUrl, nextAuto, resCloud.result, resCloud.data));
                return resCloud.errorMsg;
            }
        }

        private void CheckDel_Callback(IAsyncResult asyncResult) {
            //获取调用线程的异步调用对象  
            if (asyncResult == null) {
                throw new ArgumentNullException("asyncResult");
            }
            //del是调用线程传入的AsyncState对象  
            CheckDel_Delegate del = (CheckDel_Delegate)asyncResult.AsyncState;
            string resMsg = del.EndInvoke(asyncResult);

            CheckComm_Callback(resMsg);
        }

        /// <summary>
        /// Exceptions thrown outside the caught request call, such as while saving, fault the task.
        /// Their first inner message is then reported as the failure text.
        /// </summary>
        private void CheckTask_Callback(Task<String> checkTask) {
            string resMsg = checkTask.IsFaulted ? checkTask.Exception.InnerException.Message : checkTask.Result;

            CheckComm_Callback(resMsg);
        }

        /// <summary>
        /// Runs on the continuation thread. The message box is shown there, and Invoke is needed to
        /// touch the form.
        /// </summary>
        private void CheckComm_Callback(String resMsg) {
            OutLog.info("[loginUI][login] end:" + resMsg);
            if (resMsg == "success") {
                MessageBox.Show(string.Format("{0} {1}", Encap.mEncap4Lang.mLangInfo.mMsgBox_LoginState_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Success), Encap.mEncap4Lang.mLangInfo.mMsgBox_Success, MessageBoxButtons.OK);
                // Invoke blocks until the form's thread has run DisposeForm.
                Invoke(new DisposeFormDel(DisposeForm));
            } else {
                MessageBox.Show(string.Format("{0} {1}\n    {2}", Encap.mEncap4Lang.mLangInfo.mMsgBox_LoginState_Text, Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure, resMsg), Encap.mEncap4Lang.mLangInfo.mMsgBox_Failure, MessageBoxButtons.OK);
                Invoke(new EnableFormDel(EnableForm));
            }
        }

        /// <summary>
        /// Disposing the form also closes it.
        /// </summary>
        public void DisposeForm(){
            Dispose();
        }

        public void EnableForm(){
            base.Enabled = true;
        }

        /// <summary>
        /// Selects the first entry, which the designer lists as production. Load runs after the
        /// constructor, so this overrides InitUserInfo's empty selection.
        /// </summary>
        private void LoginForm_Load(object sender, EventArgs e)
        {
            CloudEnvComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only created by designer code that adds container-owned components, so
            // it can be null here.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            TitleLabel = new System.Windows.Forms.Label();
            CompanyNoLabel = new System.Windows.Forms.Label();
            CompanyNoTextBox = new System.Windows.Forms.TextBox();
            AccountLabel = new System.Windows.Forms.Label();
            AccountTextBox = new System.Windows.Forms.TextBox();
            PasswordLabel = new System.Windows.Forms.Label();
            PasswordTextBox = new System.Windows.Forms.TextBox();
            CloudEnvLabel = new System.Windows.Forms.Label();
            CloudEnvComboBox = new System.Windows.Forms.ComboBox();
            AutoLoginCheckBox = new System.Windows.Forms.CheckBox();
            LoginBtn = new System.Windows.Forms.Button();
            LogoPicBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(LogoPicBox)).BeginInit();
            this.SuspendLayout();
            TitleLabel.AutoSize = true;
            TitleLabel.Font = new System.Drawing.Font("宋体", 23F);
            TitleLabel.Location = new System.Drawing.Point(280, 20);
            TitleLabel.Name = "TitleLabel";
            TitleLabel.Size = new System.Drawing.Size(138, 31);
            TitleLabel.TabIndex = 0;
            TitleLabel.Tag = "rsid:LoginForm.TitleLabel.Text";
            TitleLabel.Text = "账号登录";
            CompanyNoLabel.Font = new System.Drawing.Font("宋体", 18F);
            CompanyNoLabel.Location = new System.Drawing.Point(250, 80);
            CompanyNoLabel.Name = "CompanyNoLabel";
            CompanyNoLabel.Size = new System.Drawing.Size(100, 30);
            CompanyNoLabel.TabIndex = 1;
            CompanyNoLabel.Tag = "rsid:LoginForm.CompanyNoLabel.Text";
            CompanyNoLabel.Text = "企业号";
            CompanyNoTextBox.Font = new System.Drawing.Font("宋体", 18F);
            CompanyNoTextBox.Location = new System.Drawing.Point(380, 80);
            CompanyNoTextBox.Name = "CompanyNoTextBox";
            CompanyNoTextBox.Size = new System.Drawing.Size(210, 35);
            CompanyNoTextBox.TabIndex = 2;
            AccountLabel.Font = new System.Drawing.Font("宋体", 18F);
            AccountLabel.Location = new System.Drawing.Point(250, 160);
            AccountLabel.Name = "AccountLabel";
            AccountLabel.Size = new System.Drawing.Size(100, 60);
            AccountLabel.TabIndex = 3;
            AccountLabel.Tag = "rsid:LoginForm.AccountLabel.Text";
            AccountLabel.Text = "用户名/手机号";
            AccountTextBox.Font = new System.Drawing.Font("宋体", 18F);
            AccountTextBox.Location = new System.Drawing.Point(380, 160);
            AccountTextBox.Name = "AccountTextBox";
            AccountTextBox.Size = new System.Drawing.Size(210, 35);
            AccountTextBox.TabIndex = 4;
            PasswordLabel.Font = new System.Drawing.Font("宋体", 18F);
            PasswordLabel.Location = new System.Drawing.Point(250, 240);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new System.Drawing.Size(100, 30);
            PasswordLabel.TabIndex = 5;
            PasswordLabel.Tag = "rsid:LoginForm.PasswordLabel.Text";
            PasswordLabel.Text = "密码";
            PasswordTextBox.Font = new System.Drawing.Font("宋体", 18F);
            PasswordTextBox.Location = new System.Drawing.Point(380, 240);
            PasswordTextBox.Name = "PasswordTextBox";
            PasswordTextBox.PasswordChar = '*';
            PasswordTextBox.Size = new System.Drawing.Size(210, 35);
            PasswordTextBox.TabIndex = 6;
            CloudEnvLabel.Font = new System.Drawing.Font("宋体", 18F);
            CloudEnvLabel.Location = new System.Drawing.Point(250, 320);
            CloudEnvLabel.Name = "CloudEnvLabel";
            CloudEnvLabel.Size = new System.Drawing.Size(110, 30);
            CloudEnvLabel.TabIndex = 7;
            CloudEnvLabel.Tag = "rsid:LoginForm.CloudEnvLabel.Text";
            CloudEnvLabel.Text = "云端环境";
            CloudEnvComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CloudEnvComboBox.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            CloudEnvComboBox.FormattingEnabled = true;
            CloudEnvComboBox.Items.AddRange(new object[] { "生产环境", "演示环境", "开发环境" });
            CloudEnvComboBox.Location = new System.Drawing.Point(380, 320);
            CloudEnvComboBox.Name = "CloudEnvComboBox";
            CloudEnvComboBox.Size = new System.Drawing.Size(210, 32);
            CloudEnvComboBox.TabIndex = 8;
            CloudEnvComboBox.Tag = "rsid:LoginForm.CloudEnvComboBox.Item";
            AutoLoginCheckBox.Font = new System.Drawing.Font("宋体", 18F);
            AutoLoginCheckBox.Location = new System.Drawing.Point(270, 400);
            AutoLoginCheckBox.Name = "AutoLoginCheckBox";
            AutoLoginCheckBox.Size = new System.Drawing.Size(130, 30);
            AutoLoginCheckBox.TabIndex = 9;
            AutoLoginCheckBox.Tag = "rsid:LoginForm.AutoLoginCheckBox.Text";
            AutoLoginCheckBox.Text = "自动登录";
            AutoLoginCheckBox.UseVisualStyleBackColor = true;
            LoginBtn.Font = new System.Drawing.Font("宋体", 18F);
            LoginBtn.Location = new System.Drawing.Point(270, 440);
            LoginBtn.Name = "LoginBtn";
            LoginBtn.Size = new System.Drawing.Size(140, 40);
            LoginBtn.TabIndex = 10;
            LoginBtn.Tag = "rsid:LoginForm.LoginBtn.Text";
            LoginBtn.Text = "登录";
            LoginBtn.UseVisualStyleBackColor = true;
            LoginBtn.Click += new System.EventHandler(LoginBtn_Click);
            LogoPicBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPicBox.Image")));
            LogoPicBox.Location = new System.Drawing.Point(30, 120);
            LogoPicBox.Name = "logoPicBox";
            LogoPicBox.Size = new System.Drawing.Size(192, 192);
            LogoPicBox.TabIndex = 11;
            LogoPicBox.TabStop = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(700, 500);
            this.Controls.Add(LogoPicBox);
            this.Controls.Add(LoginBtn);
            this.Controls.Add(AutoLoginCheckBox);
            this.Controls.Add(CloudEnvComboBox);
            this.Controls.Add(CloudEnvLabel);
            this.Controls.Add(PasswordTextBox);
            this.Controls.Add(PasswordLabel);
            this.Controls.Add(AccountTextBox);
            this.Controls.Add(AccountLabel);
            this.Controls.Add(CompanyNoTextBox);
            this.Controls.Add(CompanyNoLabel);
            this.Controls.Add(TitleLabel);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "rsid:LoginForm.Text";
            this.Text = "登录系统";
            this.Load += new System.EventHandler(this.LoginForm_Load);
            ((System.ComponentModel.ISupportInitialize)(LogoPicBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
