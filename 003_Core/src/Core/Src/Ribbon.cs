/*
 * Builds a custom AutoCAD ribbon tab with four panels of large icon buttons, then fills in its
 * visible text from a language resource once the application goes idle.
 * ComponentManager_ItemInitialized waits until the ribbon control exists, unhooks itself, calls
 * CreateRibbon and hooks SwitchRibbon_Lang to the Idle event; CreateRibbon can also be run
 * directly as the Lanterio command. CreateRibbon adds the tab only when no tab with mTabId is
 * present, makes it the active tab, and writes a log line. The tab, each panel source and each
 * item is created with empty text and a resource key in Tag, and SwitchRibbon_Lang later looks
 * each key up to set the displayed strings.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using Autodesk.Windows;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using CWin = System.Windows;
// using AMgdItf.Interface.Interface;

using Core.Src.Comm;
using Core.Src.MultiLang;
using Core.Src.Log;

namespace Core.Src
{
    /// <summary>
    /// Holds only static members, so all ribbon state lives in ComponentManager.Ribbon and the
    /// mTabId key rather than in any instance of this class.
    /// </summary>
    public class Ribbon
    {
        /// <summary>
        /// Id that marks the tab as this plug-in's own. CreateRibbon uses it to avoid adding a
        /// second copy and to pick the tab to activate, and SwitchRibbon_Lang uses it to find the
        /// tab to translate. It is a writable static, so changing it after the tab exists makes all
        /// three lookups miss that tab.
        /// </summary>
        public static string mTabId = "LanterioTabId";

        /// <summary>
        /// 组件管理器物件已初始化完成函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // ItemInitialized can fire for many items before the ribbon control exists; while it
            // is still null the handler does nothing and stays subscribed, so a later item event
            // retries.
            if (ComponentManager.Ribbon != null)// 如果用户界面带区控件已经生成
            {
                // Removing the handler before building means this path calls CreateRibbon once,
                // even though ItemInitialized keeps firing for later items.
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;// 取消约定

                CreateRibbon();// 创建用户界面带区

                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += SwitchRibbon_Lang;// 应用程序空闲事件响应，把事件响应函数放在这里，因为 CreateRibbon 函数在插件加载时执行中，
                                                           // 可能此时多语言接口插件还未被 AutoCAD 环境的公共语言运行时加载，
                                                           // 应用程序空闲事件响应是在该插件加载完成后完成此事件中切换语言字图层名称也就可行了
            }
        }

        /// <summary>
        /// 创建用户界面带区
        /// </summary>
        [CommandMethod("Lanterio")]
        public static void CreateRibbon()
        {
            #region 标题区
            RibbonLabel ribLabel = new RibbonLabel()
            {
                Size = RibbonItemSize.Large,
                Tag = "CAD.CommRibLabel.Text",
                Text = "",
                Id = "CAD.CommRibLabel.Text",
                ShowImage = true,
                ShowText = true
            };
            #endregion

            #region [公用]按钮
            // Tag and Id carry the same resource key and Text starts empty; SwitchRibbon_Lang
            // later sets Text to rsrcUtil.GetString of the Tag, for example the string stored
            // under "CAD.LogoRibBtn.Text" in the current language. new Uri accepts only an
            // absolute URI or rooted file path, so a bad icon path throws here and CreateRibbon
            // stops before any tab is added.
            RibbonButton logoRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.LogoRibBtn.Text",
                Text = "",
                Id = "CAD.LogoRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mLogoIcon_FilePath)),
                IsEnabled = true,// 按钮是否可单击（启用）
                CommandParameter = "LogoRibBtnClick ",// 调用LisP程序函数（.ToString 转换为字符串后面要加空格，否则LisP程序函数命名重复（例如：OPEN、OPEN1，调用OPEN会把前面也调用了）），C#运行程序函数则直接填写运行方法命名
                // CommandHandler 是 LogoRibBtnClick 具体实现注册，详见：ButtonCommandHandler类
                CommandHandler = new ButtonCommandHandler()
            };

            // The four buttons of the common panel are created with IsEnabled true, while every
            // button in the other panels starts with IsEnabled false, so only these four can be
            // clicked when the tab first appears.
            RibbonButton loginRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.LoginRibBtn.Text",
                Text = "",
                Id = "CAD.LoginRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mLoginIcon_FilePath)),
                IsEnabled = true,
                CommandParameter = "LoginRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton versionRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.VersionRibBtn.Text",
                Text = "",
                Id = "CAD.VersionRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mVersionIcon_FilePath)),
                IsEnabled = true,
                CommandParameter = "VersionRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            // Each button gets its own ButtonCommandHandler instance; the buttons differ only in
            // their resource key, icon path, CommandParameter string and enabled state, so a new
            // button follows the same pattern with new values for each.
            RibbonButton langRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.LangRibBtn.Text",
                Text = "",
                Id = "CAD.LangRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mLangIcon_FilePath)),
                IsEnabled = true,
                CommandParameter = "LangRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };
            #endregion

            #region [公用]面板
            // The panel title also starts empty; SwitchRibbon_Lang translates the Tag key into
            // Title. Items show left to right in the order of the Add calls below, so reordering
            // those calls reorders the buttons on screen.
            RibbonPanelSource commRibPanelSource = new RibbonPanelSource()
            {
                Title = "",
                Id = "CAD.CommRibPanelSource.Title",
                Tag = "CAD.CommRibPanelSource.Title"
            };
            commRibPanelSource.Items.Add(logoRibBtn);
            commRibPanelSource.Items.Add(loginRibBtn);
            commRibPanelSource.Items.Add(versionRibBtn);
            commRibPanelSource.Items.Add(langRibBtn);

            // The RibbonPanel itself carries no Tag or Id; SwitchRibbon_Lang reaches the text
            // through panel.Source, so the resource keys must sit on the source, not on the panel.
            RibbonPanel commRibPanel = new RibbonPanel
            {
                Source = commRibPanelSource
            };
            #endregion

            #region [导入测点文件]标题区
            RibbonLabel importFileRibLabel = new RibbonLabel()
            {
                Size = RibbonItemSize.Large,
                Tag = "CAD.ImportFileRibLabel.Text",
                Text = "",
                Id = "CAD.ImportFileRibLabel.Text",
                ShowImage = true,
                ShowText = true
            };
            #endregion

            #region [导入测点文件]按钮
            // Starts disabled like every button outside the common panel, with an empty caption
            // that is filled from its Tag key on the first idle after the tab is added.
            RibbonButton readLasRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ReadLasRibBtn.Text",
                Text = "",
                Id = "CAD.ReadLasRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mReadLasIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ReadLasRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton readPtsRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ReadPtsRibBtn.Text",
                Text = "",
                Id = "CAD.ReadPtsRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mReadPtsIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ReadPtsRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton readDxfPtsRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ReadDxfPtsRibBtn.Text",
                Text = "",
                Id = "CAD.ReadDxfPtsRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mReadDxfPtsIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ReadDxfPtsRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton xmlRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.XmlRibBtn.Text",
                Text = "",
                Id = "CAD.XmlRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mXmlIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "XmlRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()            
            };

            RibbonButton xmlsRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.XmlsRibBtn.Text",
                Text = "",
                Id = "CAD.XmlsRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mXmlsIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "XmlsRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };
            #endregion

            #region [导入测点文件]面板
            RibbonPanelSource importFileRibPanelSource = new RibbonPanelSource()
            {
                Title = "",
                Id = "CAD.ImportFileRibPanelSource.Title",
                Tag = "CAD.ImportFileRibPanelSource.Title"
            };
            // Only the three buttons added here appear in this panel, in this order.
            importFileRibPanelSource.Items.Add(readLasRibBtn);
            importFileRibPanelSource.Items.Add(readPtsRibBtn);
            importFileRibPanelSource.Items.Add(readDxfPtsRibBtn);

            RibbonPanel importFileRibPanel = new RibbonPanel
            {
                Source = importFileRibPanelSource
            };
            #endregion

            #region 逐趋避高程点区
            RibbonLabel getSecRibLabel = new RibbonLabel()
            {
                Size = RibbonItemSize.Large,
                Tag = "CAD.GetSecRibLabel.Text",
                Text = "",
                Id = "CAD.GetSecRibLabel.Text",
                ShowImage = true,
                ShowText = true
            };
            #endregion

            #region 逐趋避高程点按钮
            // Same layout as the other buttons: a large vertical icon, empty Text filled later
            // from the Tag key, and disabled at creation.
            RibbonButton rotateRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.RotateRibBtn.Text",
                Text = "",
                Id = "CAD.RotateRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mRotateIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "RotateRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton upRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.UpRibBtn.Text",
                Text = "",
                Id = "CAD.UpRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mUpIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "UpRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton upSetHeightRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.UpSetHeightRibBtn.Text",
                Text = "",
                Id = "CAD.UpSetHeightRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mUpSetHeightIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "UpSetHeightRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton leftRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.LeftRibBtn.Text",
                Text = "",
                Id = "CAD.LeftRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mLeftIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "LeftRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton frontRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.FrontRibBtn.Text",
                Text = "",
                Id = "CAD.FrontRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mFrontIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "FrontRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton manualUpdateRefreshEventRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ManualUpdateRefreshEventRibBtn.Text",
                Text = "",
                Id = "CAD.ManualUpdateRefreshEventRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mManualUpdateRefreshEventIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ManualUpdateRefreshEventRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton confirmOneRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ConfirmOneRibBtn.Text",
                Text = "",
                Id = "CAD.ConfirmOneRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mConfirmOneIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ConfirmOneRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton confirmAllRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ConfirmAllRibBtn.Text",
                Text = "",
                Id = "CAD.ConfirmAllRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mConfirmAllIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ConfirmAllRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };
            #endregion

            #region 逐趋避高程点面板
            RibbonPanelSource getSecRibPanelSource = new RibbonPanelSource() 
            {
                Title = "",
                Id = "CAD.GetSecRibPanelSource.Title",
                Tag = "CAD.GetSecRibPanelSource.Title"
            };
            // Eight buttons make up this panel, and the order of these Add calls is their order on
            // screen.
            getSecRibPanelSource.Items.Add(rotateRibBtn);
            getSecRibPanelSource.Items.Add(upRibBtn);
            getSecRibPanelSource.Items.Add(upSetHeightRibBtn);
            getSecRibPanelSource.Items.Add(leftRibBtn);
            getSecRibPanelSource.Items.Add(frontRibBtn);
            getSecRibPanelSource.Items.Add(manualUpdateRefreshEventRibBtn);
            getSecRibPanelSource.Items.Add(confirmOneRibBtn);
            getSecRibPanelSource.Items.Add(confirmAllRibBtn);

            RibbonPanel getSecRibPanel = new RibbonPanel
            {
                Source = getSecRibPanelSource
            };
            #endregion

            #region 枢纽CAD操作区
            RibbonLabel handleSecRibLabel = new RibbonLabel()
            {
                Size = RibbonItemSize.Large,
                Tag = "CAD.HandleSecRibLabel.Text",
                Text = "",
                Id = "CAD.HandleSecRibLabel.Text",
                ShowImage = true,
                ShowText = true
            };
            #endregion

            #region 枢纽CAD操作按钮
            RibbonButton projectRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.ProjectRibBtn.Text",
                Text = "",
                Id = "CAD.ProjectRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mProjectIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "ProjectRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton autoDrawLocalRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.AutoDrawLocalRibBtn.Text",
                Text = "",
                Id = "CAD.AutoDrawLocalRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mAutoDrawLocalIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "AutoDrawLocalRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton autoDrawCloudRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.AutoDrawCloudRibBtn.Text",
                Text = "",
                Id = "CAD.AutoDrawCloudRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mAutoDrawCloudIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "AutoDrawCloudRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };

            RibbonButton autoDimRibBtn = new RibbonButton()
            {
                Size = RibbonItemSize.Large,
                Orientation = Orientation.Vertical,
                Tag = "CAD.AutoDimRibBtn.Text",
                Text = "",
                Id = "CAD.AutoDimRibBtn.Text",
                ShowImage = true,
                ShowText = true,
                LargeImage = new BitmapImage(new Uri(GlobalFixedConfig.mAutoDimIcon_FilePath)),
                IsEnabled = false,
                CommandParameter = "AutoDimRibBtnClick ",
                CommandHandler = new ButtonCommandHandler()
            };
            #endregion

            #region 枢纽CAD操作面板
            RibbonPanelSource handleSecRibPanelSource = new RibbonPanelSource() 
            { 
                Title = "",
                Id = "CAD.HandleSecRibPanelSource.Title",
                Tag = "CAD.HandleSecRibPanelSource.Title"
            };
            // Four buttons make up the last panel, shown in this Add order.
            handleSecRibPanelSource.Items.Add(projectRibBtn);
            handleSecRibPanelSource.Items.Add(autoDrawLocalRibBtn);
            handleSecRibPanelSource.Items.Add(autoDrawCloudRibBtn);
            handleSecRibPanelSource.Items.Add(autoDimRibBtn);

            RibbonPanel handleSecRibPanel = new RibbonPanel
            {
                Source = handleSecRibPanelSource
            };
            #endregion

            #region 选项卡
            // Id is set here and then overwritten with mTabId below, so only Tag keeps the
            // resource key. SwitchRibbon_Lang prefers Tag, which is why the title resolves from
            // "CAD.RibTab.Title" rather than from a lookup of mTabId.
            RibbonTab ribTab = new RibbonTab()
            {
                Title = "",
                Id = "CAD.RibTab.Title",
                Tag = "CAD.RibTab.Title"
            };
            // The tab Id must equal mTabId for the duplicate check, the activation loop and
            // SwitchRibbon_Lang to find this tab.
            ribTab.Id = mTabId;
            // Panels appear in this order: common, import, the eight-button panel, then the
            // four-button panel.
            ribTab.Panels.Add(commRibPanel);
            ribTab.Panels.Add(importFileRibPanel);
            ribTab.Panels.Add(getSecRibPanel);
            ribTab.Panels.Add(handleSecRibPanel);
            #endregion

            // Everything above is built before checking for the ribbon; when the ribbon control
            // does not exist yet, the built objects are dropped, no tab is added and nothing is
            // logged.
            var ribCtrl = ComponentManager.Ribbon;
            if (ribCtrl == null)
            {
                return;
            }
            // Running the Lanterio command again finds the existing tab by mTabId, so the newly
            // built tab object is dropped and no second tab appears; only the activation and
            // logging below repeat.
            if (!System.Linq.Enumerable.Any(ribCtrl.Tabs, tab => tab.Id == mTabId))
            {
                ribCtrl.Tabs.Add(ribTab);
                // The tab goes in with empty texts, so its titles and captions stay blank until
                // the next Idle event runs SwitchRibbon_Lang.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += SwitchRibbon_Lang;
            }

            //切换CAD用户带区的当前活动选项卡
            for (int iLoop = 0; iLoop < ribCtrl.Tabs.Count; ++iLoop)
            {
                // Every tab is visited, so besides activating the plug-in tab this sets IsActive
                // false on all other tabs, including the one that was active before.
                RibbonTab tab = ribCtrl.Tabs[iLoop];
                tab.IsActive = (tab.Id == mTabId ? true : false);// 设置选项卡的 Id，与创建时一样；设置该选项卡是否激活，
                                                                 // 激活的话，AutoCAD中用户界面带区中选项卡切换到该选项卡
            }

            // 运行日志日志记录
            List<string> logContents = new() { "ThreadId: " + System.Threading.Thread.CurrentThread.ManagedThreadId, "    Create Ribbon complete." };
            // The log entry holds the managed thread id and a completion line; it is written on
            // every run that finds the ribbon control, whether the tab was newly added or already
            // present.
            UniversalLogGenerator.AppendContents2LogFile4Share_ThreadSafe(GlobalFixedConfig.mCoreLog_FilePath, logContents);
        }

        /// <summary>
        /// 切换用户界面带区语言类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SwitchRibbon_Lang(object sender, EventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= SwitchRibbon_Lang;//【关键】取消对应用程序空闲事件响应
            // Idle fires repeatedly while AutoCAD waits for input; because the handler is unhooked
            // first, each subscription translates the ribbon once, using the resource helper held
            // by Encap.mEncap4Lang at that moment.
            SwitchRibbon_Lang(Encap.mEncap4Lang.mRsrcUtil);
        }

        /// <summary>
        /// Walks tab, then panel sources, then items, and replaces each displayed string with
        /// rsrcUtil.GetString of its key, taking Tag when set and Id otherwise. Only the tab whose
        /// Id equals mTabId is changed; every other tab is skipped. For items built by
        /// CreateRibbon, Tag and Id hold the same key, while for the tab Tag is the key and Id is
        /// mTabId.
        /// </summary>
        private static void SwitchRibbon_Lang(RsrcUtil rsrcUtil)
        {
            // When the ribbon control is missing, or the plug-in tab has not been added yet,
            // nothing is changed, so this depends on CreateRibbon having added the tab before it
            // runs.
            var ribCtrl = ComponentManager.Ribbon;
            if (ribCtrl != null)
            {
                if (ribCtrl.Tabs != null)
                {
                    for (int iLoop = 0; iLoop < ribCtrl.Tabs.Count; ++iLoop)
                    {
                        RibbonTab ribTab = ribCtrl.Tabs[iLoop];//选项卡

                        if (ribTab != null)
                        {
                            if ((ribTab.Id != null) && (ribTab.Id == mTabId))
                            {
                                //关键在下面这句，英文版本输出英文，其它版本输出中文
                                string newContent = "";
                                // Id is already known to be non-null from the check above, so when
                                // Tag is missing the lookup falls back to the key mTabId itself.
                                if (ribTab.Tag != null)
                                {
                                    newContent = rsrcUtil.GetString(ribTab.Tag.ToString());
                                }
                                else if (ribTab.Id != null)
                                {
                                    newContent = rsrcUtil.GetString(ribTab.Id.ToString());
                                }

                                // "$0" in the translated tab title stands for the software name;
                                // for example a resource string "$0 Tools" with mSoftwareName
                                // "ABC" gives the title "ABC Tools". Panel titles and item
                                // captions get no such substitution.
                                ribTab.Title = newContent.Replace("$0", Encap.mEncap4Lang.mLangInfo.mSoftwareName);

                                RibbonPanelCollection ribPanelCollection = ribTab.Panels;

                                if (ribPanelCollection != null)
                                {
                                    for (int jLoop = 0; jLoop < ribPanelCollection.Count; ++jLoop)
                                    {
                                        RibbonPanel curPanel = ribPanelCollection[jLoop];
                                        if (curPanel != null)
                                        {
                                            RibbonPanelSource ribPanelSrc = curPanel.Source;
                                            if (ribPanelSrc != null)
                                            {
                                                // When both Tag and Id are null the panel title is
                                                // left as it was, unlike the tab, which always has
                                                // its Title assigned.
                                                if (ribPanelSrc.Tag != null)
                                                {
                                                    ribPanelSrc.Title = rsrcUtil.GetString(ribPanelSrc.Tag.ToString());
                                                }
                                                else if (ribPanelSrc.Id != null)
                                                {
                                                    ribPanelSrc.Title = rsrcUtil.GetString(ribPanelSrc.Id.ToString());
                                                }

                                                RibbonItemCollection ribItemCollection = ribPanelSrc.Items;

                                                if (ribItemCollection != null)
                                                {
                                                    for (int kLoop = 0; kLoop < ribItemCollection.Count; ++kLoop)
                                                    {
                                                        // Labels and buttons alike are RibbonItem, so both
                                                        // get their Text set here; only the direct Items of
                                                        // each panel source are visited, not any items
                                                        // nested inside them.
                                                        RibbonItem curItem = ribItemCollection[kLoop];
                                                        if (curItem != null)
                                                        {
                                                            if (curItem.Tag != null)
                                                            {
                                                                // For a button built by CreateRibbon, the Tag
                                                                // "CAD.LoginRibBtn.Text" is passed to GetString and
                                                                // the result becomes the caption shown under its
                                                                // icon.
                                                                curItem.Text = rsrcUtil.GetString(curItem.Tag.ToString());
                                                            }
                                                            else if (curItem.Id != null)
                                                            {
                                                                curItem.Text = rsrcUtil.GetString(curItem.Id.ToString());
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
