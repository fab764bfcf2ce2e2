using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using CalvoRio.Helper;
using CalvoRio.Model;
using Core.Src;
using Core.Src.Comm;
using Core.Src.Verify;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs a command that shows a modal form, as a user answers it: on the command's thread, every 100 ms, drive gets
    /// the open form of type T until it returns true (after 60 s the form is closed); message boxes (from any thread)
    /// are closed and their "caption|text" returned.
    /// </summary>
    internal static class Dialogs
    {
        public static List<string> Run<T>(Action command, Func<T, bool> drive) where T : Form
        {
            var boxes = new List<string>();
            var closed = new HashSet<Form>();
            FieldInfo boxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            var closer = new System.Threading.Timer(_ =>
            {
                lock (closed)
                    foreach (Form box in OpenForms().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible && closed.Add(f)))
                    {
                        boxes.Add(box.Text + "|" + boxText.GetValue(box));
                        box.BeginInvoke(new Action(box.Close));
                    }
            }, null, 100, 100);
            // the pointer off the forms: Mono's X11 driver starts and stops its one hover timer from whichever thread
            // sees the pointer enter or leave a form, and its timer lists are not thread safe
            Cursor.Position = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Right - 1, Screen.PrimaryScreen.Bounds.Bottom - 1);
            DateTime deadline = DateTime.Now.AddSeconds(60);
            bool done = false, driving = false;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = OpenForms().OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null || driving) return;
                driving = true;
                if (DateTime.Now > deadline) form.Close();
                else if (!done) done = drive(form);
                driving = false;
            };
            timer.Start();
            try { command(); }
            finally { timer.Dispose(); closer.Dispose(); }
            lock (closed) return boxes;
        }

        private static List<Form> OpenForms()
        {
            try { return Application.OpenForms.Cast<Form>().ToList(); }
            catch (InvalidOperationException) { return new List<Form>(); } // changed by another thread meanwhile
        }
    }

    [Collection("Host")]
    public class LoginTests : IClassFixture<CloudServerFixture>
    {
        private readonly CloudServerFixture cloud;

        public LoginTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            GlobalConfig.mProd_EnvCloudApiUrl = GlobalConfig.mDemo_EnvCloudApiUrl = GlobalConfig.mDev_EnvCloudApiUrl = cloud.Url;
        }

        /// <summary>Types into the LoginForm's fields and clicks Login, as a user does.</summary>
        private static void Login(LoginForm form, string companyNo, string password, bool autoLogin)
        {
            form.Controls["CompanyNoTextBox"].Text = companyNo;
            form.Controls["AccountTextBox"].Text = "tester";
            form.Controls["PasswordTextBox"].Text = password;
            ((ComboBox)form.Controls["CloudEnvComboBox"]).SelectedIndex = 2;
            ((CheckBox)form.Controls["AutoLoginCheckBox"]).Checked = autoLogin;
            Control login = form.Controls["LoginBtn"];
            login.Focus(); // as a click does
            ((Button)login).PerformClick();
        }

        [Fact]
        public void LoginRibBtnClick_RightPassword_SignsInSavesUserEnablesRibbonOpensGate()
        {
            var button = new RibbonButton { IsEnabled = false };
            var source = new RibbonPanelSource();
            source.Items.Add(button);
            var tab = new RibbonTab { Id = Ribbon.mTabId };
            tab.Panels.Add(new RibbonPanel { Source = source });
            RibbonServices.RibbonPaletteSet = new RibbonPaletteSet { RibbonControl = new RibbonControl() };
            RibbonServices.RibbonPaletteSet.RibbonControl.Tabs.Add(tab);
            UserInfo before = Encap.mUserInfo;
            Encap.mUserInfo = null;
            try
            {
                List<string> boxes = Dialogs.Run<LoginForm>(Encap.LoginRibBtnClick, form => { Login(form, "1001", "Vortex2024", true); return true; });

                var lang = Encap.mEncap4Lang.mLangInfo;
                Assert.Equal(new[] { $"{lang.mMsgBox_Success}|{lang.mMsgBox_LoginState_Text} {lang.mMsgBox_Success}" }, boxes);
                Assert.Equal("tester", Encap.mUserInfo.account);
                Assert.False(string.IsNullOrEmpty(Encap.mUserInfo.sessionId));
                Assert.True(button.IsEnabled);
                object gate = typeof(Encap).GetMethod("After_Login_Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "test", null, null });
                Assert.Equal(GlobalFixedConfig.mCode_Map[CodeEnum.IgoreDoc], gate);

                Encap.mUserInfo = null; // next start: the form comes up filled from the saved user
                using (var again = new LoginForm())
                {
                    Assert.Equal("1001", again.Controls["CompanyNoTextBox"].Text);
                    Assert.Equal("Vortex2024", again.Controls["PasswordTextBox"].Text);
                    Assert.True(((CheckBox)again.Controls["AutoLoginCheckBox"]).Checked);
                }
            }
            finally
            {
                RibbonServices.RibbonPaletteSet = null;
                Encap.mUserInfo = before;
                File.Delete(Path.Combine(GlobalFixedConfig.mRootDll_IsCoreDll_FolderPath, "LastUserInfo.json"));
            }
        }

        [Fact]
        public void LoginForm_WrongPasswordThenEmptyField_SaysSoAndStaysOpen()
        {
            UserInfo before = Encap.mUserInfo;
            Encap.mUserInfo = null;
            int step = 0;
            bool enabledAfterFailure = false;
            try
            {
                List<string> boxes = Dialogs.Run<LoginForm>(Encap.LoginRibBtnClick, form =>
                {
                    if (step == 0) Login(form, "1001", "not-the-password", false);
                    else if (step == 1 && form.Enabled) { enabledAfterFailure = true; Login(form, "", "Vortex2024", false); }
                    else if (step == 2) form.Close();
                    else return false;
                    return ++step == 3;
                });

                var lang = Encap.mEncap4Lang.mLangInfo;
                Assert.Contains($"{lang.mMsgBox_Failure}|{lang.mMsgBox_LoginState_Text} {lang.mMsgBox_Failure}\n    wrong password", boxes);
                Assert.Equal($"{lang.mMsgBox_Error}|{lang.mMsgBox_Input_Text} {lang.mLoginForm_CompanyNoLabel_Text}", boxes.Last());
                Assert.True(enabledAfterFailure);
                Assert.Null(Encap.mUserInfo);
            }
            finally
            {
                Encap.mUserInfo = before;
            }
        }

        [Fact]
        public void LoginForm_SignInFails_SaysSoWithoutPasswordAndStaysOpen()
        {
            UserInfo before = Encap.mUserInfo;
            Encap.mUserInfo = null;
            string url = GlobalConfig.mDev_EnvCloudApiUrl;
            // the user file cannot be written (a product folder without write rights): a folder stands in its place
            string userFile = Path.Combine(GlobalFixedConfig.mRootDll_IsCoreDll_FolderPath, "LastUserInfo.json");
            int step = 0;
            DateTime answerBy = DateTime.MaxValue;
            try
            {
                List<string> boxes = Dialogs.Run<LoginForm>(Encap.LoginRibBtnClick, form =>
                {
                    if (!form.Enabled && DateTime.Now < answerBy) return false; // the answer of the last sign-in not shown yet
                    if (!form.Enabled) { form.Enabled = true; form.Close(); return true; } // no answer came: closed (a disabled form does not close)
                    answerBy = DateTime.Now.AddSeconds(20);
                    if (step == 0) Login(form, "1001", "not-the-password", false);
                    else if (step == 1) { GlobalConfig.mDev_EnvCloudApiUrl = null; Login(form, "1001", "Vortex2024", false); } // no service address set
                    else if (step == 2) { GlobalConfig.mDev_EnvCloudApiUrl = url; Directory.CreateDirectory(userFile); Login(form, "1001", "Vortex2024", false); }
                    else form.Close();
                    return ++step == 4;
                });

                var lang = Encap.mEncap4Lang.mLangInfo;
                Assert.Equal(4, step);
                Assert.DoesNotContain(boxes, box => box.Contains("not-the-password"));
                Assert.Equal(3, boxes.Count(box => box.StartsWith($"{lang.mMsgBox_Failure}|{lang.mMsgBox_LoginState_Text} {lang.mMsgBox_Failure}\n    ")));
                Assert.Contains("LastUserInfo.json", boxes.Last());
                Assert.Null(Encap.mUserInfo);
            }
            finally
            {
                GlobalConfig.mDev_EnvCloudApiUrl = url;
                if (Directory.Exists(userFile)) Directory.Delete(userFile);
                Encap.mUserInfo = before;
            }
        }
    }
}
