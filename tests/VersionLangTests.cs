using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.Windows;
using Core.Src;
using Core.Src.Comm;
using Core.Src.MultiLang;
using Core.Src.Ota;
using Core.Src.Verify;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Same collection as StartTests, so these run one at a time with it on the same host.
    /// </summary>
    [Collection("Host")]
    public class VersionLangTests : IClassFixture<CloudServerFixture>
    {
        private readonly HostFixture host;
        private readonly CloudServerFixture cloud;

        public VersionLangTests(HostFixture host, CloudServerFixture cloud)
        {
            this.host = host;
            this.cloud = cloud;
        }

        private static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

        [Fact]
        public void VersionRibBtnClick_NewerRelease_DownloadsStartsInstallerWritesVersionFile()
        {
            GlobalConfig.mDev_EnvCloudApiUrl = cloud.Url;
            // Cleared so the form queries the URL set above instead of reusing an earlier result.
            RuntimeContext.GetInstance().mOtaInfo_CloudLatest = null;
            // Both files are removed first, so the checks below prove this run wrote them.
            File.Delete(GlobalConfig.mSoftwareVerNumTxt_FilePath);
            string installer = Path.Combine(GlobalFixedConfig.mUpgrade_FolderPath, "VORTEX_V1.1.0.msi");
            File.Delete(installer);
            string log = Path.Combine(Path.GetTempPath(), "msiexec.log");
            // The log is only appended to. Reading from its old length skips lines from earlier
            // runs.
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;
            string path = Environment.GetEnvironmentVariable("PATH");
            // The Msiexec folder under stubs is searched first, so the installer launch runs the
            // program there, which writes that log.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(host.Root, "stubs", "Msiexec") + Path.PathSeparator + path);
            bool clicked = false;
            int progress = -1;
            try
            {
                List<string> boxes = Dialogs.Run<UpgradeForm>(Encap.VersionRibBtnClick, form =>
                {
                    Button update = (Button)Find(form, "UpgradeBtn");
                    // Click once, when the newer version shows. The button becomes enabled again
                    // only after the download and install end, and the bar is read then.
                    if (!clicked && Find(form, "LatestVersionLabel").Text == "V1.1.0") { update.PerformClick(); clicked = true; }
                    else if (clicked && update.Enabled) { progress = ((ProgressBar)Find(form, "ProgressBar")).Value; form.Close(); return true; }
                    return false;
                });

                Assert.Equal(100, progress);
                Assert.Equal(File.ReadAllBytes(Path.Combine(host.Root, "stubs", "CloudServer", "files", "VORTEX_V1.1.0.msi")), File.ReadAllBytes(installer));
                using (var reader = new StreamReader(log))
                {
                    reader.BaseStream.Seek(logStart, SeekOrigin.Begin);
                    Assert.Contains($"Installed {installer} (", reader.ReadToEnd());
                }
                Assert.Equal(GlobalConfig.mSoftwareVerNum, File.ReadAllText(GlobalConfig.mSoftwareVerNumTxt_FilePath));
                var lang = Encap.mEncap4Lang.mLangInfo;
                // Entries read as "caption|text". Exactly one box is expected: the version
                // message.
                Assert.Equal(new[] { $"VORTEX 版本信息（{lang.mMsgBox_Version_NotProtected_Caption}）|VORTEX 当前版本：\n\n    {GlobalConfig.mSoftwareVerNum}" }, boxes);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void UpgradeForm_ServiceUnreachableOrNothingNewer_SaysWhich()
        {
            // mVersion is static and shared, so it is put back whatever happens.
            string version = GlobalConfig.mVersion;
            try
            {
                // A free port has no listener, so the check fails. A product version equal to the
                // server's release leaves nothing newer.
                foreach (var (url, productVersion, expected) in new[] {
                    ($"http://{cloud.Host}:{CloudServerFixture.FreePort(cloud.Host)}", version, "版本检测失败"),
                    (cloud.Url, "V1.1.0", "当前已是最新版本") })
                {
                    GlobalConfig.mDev_EnvCloudApiUrl = url;
                    GlobalConfig.mVersion = productVersion;
                    RuntimeContext.GetInstance().mOtaInfo_CloudLatest = null;
                    string latest = null, detail = null;
                    bool updateEnabled = true;

                    Dialogs.Run<UpgradeForm>(() => new UpgradeForm().ShowDialog(), form =>
                    {
                        latest = Find(form, "LatestVersionLabel").Text;
                        detail = Find(form, "DetailTextBox").Text;
                        updateEnabled = Find(form, "UpgradeBtn").Enabled;
                        // "---" stays until the check answers, so keep waiting.
                        if (latest == "---") return false;
                        form.Close();
                        return true;
                    });

                    Assert.Equal(expected, latest);
                    // In the failure case the detail box holds other text.
                    Assert.Equal(expected == "当前已是最新版本", detail == "---");
                    Assert.False(updateEnabled);
                }
            }
            finally
            {
                GlobalConfig.mVersion = version;
            }
        }

        [Fact]
        public void LangRibBtnClick_Twice_SwitchesConfigFormsMessagesAndRibbon()
        {
            // Tags carry resource keys that the switch reads to rewrite Text and Title.
            var button = new RibbonButton { Tag = "CAD.LoginRibBtn.Text" };
            var source = new RibbonPanelSource { Tag = "CAD.CommRibPanelSource.Title" };
            source.Items.Add(button);
            var tab = new RibbonTab { Id = Ribbon.mTabId, Tag = "CAD.RibTab.Title" };
            tab.Panels.Add(new RibbonPanel { Source = source });
            ComponentManager.Ribbon = new RibbonControl();
            ComponentManager.Ribbon.Tabs.Add(tab);
            // Built without running its constructor. Only mState is set before MsgForm receives
            // it.
            var group = (Group)FormatterServices.GetUninitializedObject(typeof(Group));
            group.mState = new State();
            GlobalConfig.mDev_EnvCloudApiUrl = cloud.Url;
            try
            {
                // Starting from zh-CHS, two clicks go to en-US and back, leaving the language the
                // other tests expect.
                foreach (var (lang, login, panel, success, prompt, upgrade) in new[] {
                    ("en-US", "Login", "Common", "Success", "Displaying the point cloud, please wait......",
                        "Version Check and Upgrade|Current version:|Latest version:|Update Now"),
                    ("zh-CHS", "登录", "公用", "成功", "正在显示点云，稍等一下......", "版本检测与升级|当前版本：|最新版本：|立即更新") })
                {
                    Encap.LangRibBtnClick();
                    // Raised so work queued for the host's idle event has run before the checks.
                    AcadApp.RaiseIdle();

                    // Enum names use '_' where culture names use '-'.
                    Assert.Equal(lang, Encap.mEncap4Lang.mLangEnum.ToString().Replace('_', '-'));
                    Assert.Contains($"<add key=\"Language\" value=\"{lang}\" />", File.ReadAllText(GlobalFixedConfig.mAppConfig_FilePath));
                    using (var loginForm = new LoginForm())
                    {
                        Encap.mEncap4Lang.ApplyResources(loginForm);
                        Assert.Equal(login, loginForm.Controls["LoginBtn"].Text);
                    }
                    var msgForm = new MsgForm(MsgFormTypeEnum.Ps_Display, group, null, null);
                    Encap.mEncap4Lang.ApplyResources(msgForm);
                    msgForm.mCheck_CancelTokenSource.Cancel();
                    Assert.Equal(prompt, msgForm.Controls["PromptLabel"].Text);
                    msgForm.Dispose();
                    Assert.Equal(success, Encap.mEncap4Lang.mLangInfo.mMsgBox_Success);
                    string upgradeTexts = null;
                    Dialogs.Run<UpgradeForm>(Encap.VersionRibBtnClick, form =>
                    {
                        if (Find(form, "LatestVersionLabel").Text == "---") return false;
                        upgradeTexts = string.Join("|", form.Text, Find(form, "CurrentLabel").Text, Find(form, "LatestLabel").Text, Find(form, "UpgradeBtn").Text);
                        form.Close();
                        return true;
                    });
                    Assert.Equal(upgrade, upgradeTexts);
                    // The tab title stays the same in both languages.
                    Assert.Equal((login, panel, "Lanterio"), (button.Text, source.Title, tab.Title));
                }
            }
            finally
            {
                // Drop the ribbon built here so later tests start without it.
                ComponentManager.Ribbon = null;
            }
        }
    }
}
