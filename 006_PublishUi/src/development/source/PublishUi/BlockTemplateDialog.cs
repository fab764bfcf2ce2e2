/*
 * Lets AutoCAD's publishing services open a block template dialog and get back the path of the
 * saved template. When the extension loads, MyApplication registers a static callback. Each call
 * to that callback creates a new BlockTemplateDialogMgr, so no state carries over between calls.
 * In edit mode the manager loads an existing extraction settings file and appends its drawing
 * paths to the caller's own collection. Otherwise it starts from new settings. In both cases it
 * then shows PublishBlockTemplateDialog modally and keeps the path the dialog reports.
 * ListViewCellEditEventArgs adds a column index to the standard label-edit arguments.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DataExtraction;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.PlottingServices;
using System.Collections.Specialized;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Globalization;
using System.Resources;

using Autodesk.AutoCAD.Publishing;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
   public class BlockTemplateDialogMgr
   {
      DxExtractionSettings mDrawingDxSetting;
      StringCollection mDwgList;
      string sBlkFilePath = "";

      public BlockTemplateDialogMgr()
      {
      }

      /// <summary>
      /// Gives the folder used to resolve references stored in a settings file. A null or empty
      /// path falls back to the process's current directory.
      /// </summary>
      public static string GetRootDirectory(string strDxe)
      {
         if (strDxe == null || strDxe.Length == 0)
            return Directory.GetCurrentDirectory();
         return Path.GetDirectoryName(strDxe);

      }

      public bool InvokeBlockTemplateDialog(StringCollection dwgList, string blkFile, bool bEdit)
      {
         // The caller's collection is stored by reference, so every path added below ends up in
         // the caller's list.
         mDwgList = dwgList;

         // Loading happens only in edit mode with a nonempty path. If the named file does not
         // exist, loading is skipped and the code goes straight to the dialog.
         if (bEdit == true && blkFile.Length != 0)
         {
            if (new FileInfo(blkFile).Exists == true)
            {
               try
               {
                  mDrawingDxSetting = LoadDxFile(blkFile);
                  if (!DebugUtil.Verify(mDrawingDxSetting != null))
                     return false;

                  IDxFileList fileList = mDrawingDxSetting.DrawingDataExtractor.Settings.DrawingList;
                  string rootDir = GetRootDirectory(blkFile);

                  // Files are resolved against the settings file's folder. Names accepted by
                  // isDwgName are kept as they are. Names ending in .dwt or .sv$ are replaced with
                  // the active document's window title. Any other name is skipped.
                  foreach (IDxFileReference  dxFile in fileList.Files)
                  {
                     String filepath = dxFile.Resolve(rootDir);
                     if (isDwgName(filepath) == false)
                     {
                        if (filepath.ToLower().EndsWith(".dwt") == false &&
                              filepath.ToLower().EndsWith(".sv$") == false)
                           continue;
                        // Usually this is the current drawing is new
                        filepath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Window.Text;
                     }

                     mDwgList.Add(filepath);
                  }

                  // Folder selections use ToString instead of Resolve. Unlike the loop above, a
                  // name that is neither a drawing nor .dwt/.sv$ is still added unchanged.
                  foreach (IDxFolder dxFolder in fileList.Folders)
                  {
                     foreach (IDxFileReference dxRef in dxFolder.SelectedFiles)
                     {
                        string filepath = dxRef.ToString();
                        if (isDwgName(filepath) == false)
                        {
                           if (filepath.ToLower().EndsWith(".dwt") == true ||
                                 filepath.ToLower().EndsWith(".sv$") == true)
                           {
                              // Usually this is the current drawing is new
                              filepath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Window.Text;
                           }
                        }
                        mDwgList.Add(filepath);
                     }
                  }
               }
               catch (System.Exception)
               {
                  System.Windows.Forms.MessageBox.Show(LocalResources.GetString("TemplateBad"), string.Format(LocalResources.GetString("MsgTitle"),  HostApplicationServices.Current.Product.ToString()),
                              MessageBoxButtons.OK);
                  return false;
               }
            }
         }
         else
         {
            // Outside edit mode, the dialog starts from new settings with preset extraction flags
            // instead of from a file.
            mDrawingDxSetting = new DxExtractionSettings();
            mDrawingDxSetting.DrawingDataExtractor.Settings.ExtractFlags = (ExtractFlags)5;
         }

         PublishBlockTemplateDialog dlg = new PublishBlockTemplateDialog(mDrawingDxSetting,
                                                            mDwgList,
                                                            blkFile,
                                                            bEdit);

         System.Windows.Forms.DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);

         // The path is read whatever the dialog returns. The callback only passes it on when the
         // result is OK.
         sBlkFilePath = dlg.GetBlkFilePath();

         return (result == System.Windows.Forms.DialogResult.OK);
      }

      /// <summary>
      /// A missing file raises FileNotFoundException before FromFile runs. All exceptions propagate
      /// to the caller.
      /// </summary>
      public DxExtractionSettings LoadDxFile(string fileName)
      {
         try
         {
            if (new FileInfo(fileName).Exists == false)
               throw new FileNotFoundException();

            return DxExtractionSettings.FromFile(fileName, false, true) as DxExtractionSettings;
         }
         catch (System.Exception)
         {
            throw;
         }
      }

      public string GetBlockTemplateFilePath()
      {
         return sBlkFilePath;
      }

      /// <summary>
      /// The name must end in .dwg, in any case. It is then accepted if the file exists on disk or
      /// if the name starts with "drawing". For example, a missing "Plan.dwg" gives false, while a
      /// missing "Drawing1.dwg" gives true.
      /// </summary>
      public static bool isDwgName(string str)
      {
         if (str == null || str.Length == 0)
         {
            return false;
         }
         if (str.ToLower().EndsWith(".dwg") == true)
         {
            if (File.Exists(str) == true)
            {
               return true;
            }
            if (str.ToLower().StartsWith("drawing") == true)
            {
               return true;
            }
         }
         return false;
      }
   }

   public class MyApplication : IExtensionApplication
   {
      /// <summary>
      /// Looks up a string in the dialog's resources using the product's locale. It then registers
      /// the static callback that the publishing services invoke.
      /// </summary>
      public void Initialize()
      {
         System.Resources.ResourceManager cachedResourceManager = 
                  new System.Resources.ResourceManager(typeof(PublishBlockTemplateDialog) );

         string str = cachedResourceManager.GetString(
                                                    "label1.AccessibleDescription",
                                                    new System.Globalization.CultureInfo(SystemObjects.DynamicLinker.ProductLcid, true));

         AcPublishServices.SetInvokePublishBlockTemplateDialogProc( new InvokePublishBlockTemplateDialog(MyApplication.InvokePublishBlockTemplateDialog) );
			
      }

      public static bool InvokePublishBlockTemplateDialog(StringCollection  srcDwgList, string blkfile, bool bEdit, out string savedBlkFile)
      {
         // The out parameter is set first so that it has a value, empty, when the call returns
         // false.
         savedBlkFile = "";

         BlockTemplateDialogMgr mgr = new BlockTemplateDialogMgr();

         bool bRet = mgr.InvokeBlockTemplateDialog(srcDwgList, blkfile, bEdit);

         if (bRet == true)
         {
            savedBlkFile = mgr.GetBlockTemplateFilePath();
            return true;
         }

         return false;
      }   


      public void Terminate()
      {
      }

   }

   /// <summary>
   /// The base class's Item serves as the row index, and a column index is added beside it.
   /// </summary>
   public class ListViewCellEditEventArgs : LabelEditEventArgs
   {
      protected int m_colIndex;

      public ListViewCellEditEventArgs(int rowIndex, int colIndex, string sLabel)
         : base(rowIndex, sLabel)
      {
         m_colIndex = colIndex;
      }

      public int RowIndex
      {
         get { return base.Item; }
      }

      public int ColumnIndex
      {
         get { return m_colIndex; }
      }
   }
}
