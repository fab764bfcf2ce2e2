/*
 * Sets up the plugin when AutoCAD loads it. Initialize applies the fixed configuration, installs
 * an assembly resolver, applies the global configuration and initializes Encap. It then hooks
 * ribbon item creation and document teardown. Finally it sets Encap.mIsProtected to true only when
 * all three DLL paths pass SupportUniversal.IsProtected. Terminate does nothing.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;

using Core.Src.Comm;
using Core.Src.Support;
using Autodesk.Windows;

namespace Core.Src
{
    // 在完全初始化 AutoCAD 以后才会调用该类
    public class AppLoader : IExtensionApplication
    {
        // 在AutoCAD加载自定义项目时运行
        void IExtensionApplication.Initialize()
        {
            GlobalFixedConfig.SetGlobalFixedConfig();
            // The handler is attached before GlobalConfig and Encap.Init run, so it also serves
            // any assembly that fails to resolve during those calls.
            AppDomain.CurrentDomain.AssemblyResolve += GlobalFixedConfig.CurrentDomain_AssemblyResolve;
            GlobalConfig.SetGlobalConfig();

            Encap.Init();


            ComponentManager.ItemInitialized += Ribbon.ComponentManager_ItemInitialized;



            Autodesk.AutoCAD.ApplicationServices.DocumentCollection dm = AcApp.DocumentManager;
            dm.DocumentToBeDestroyed += new DocumentCollectionEventHandler(Encap.Docs_DocumentToBeDestroyed);


            // The && chain stops at the first path that fails, and the remaining DLLs are not
            // checked.
            if (SupportUniversal.IsProtected(GlobalFixedConfig.mPcdSegDll_FilePath)
                && SupportUniversal.IsProtected(GlobalFixedConfig.mMvsDll_FilePath)
                && SupportUniversal.IsProtected(GlobalFixedConfig.mLineDetectorDll_FilePath))
            {
                Encap.mIsProtected = true;
            }
            else
            {
                Encap.mIsProtected = false;

            }
        }

        /// AutoCAD关闭时执行
        void IExtensionApplication.Terminate()
        {
        }
    }
}
