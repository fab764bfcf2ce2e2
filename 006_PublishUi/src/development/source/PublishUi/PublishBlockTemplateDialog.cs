/*
 * A fixed-size WinForms dialog whose controls are laid out in code and then given resource text.
 * The constructor fills the drawing list and the file box, and Browse picks a save path. The OK
 * handler replaces the extractor's drawing list with the listed drawings, saves the settings to
 * the chosen full path and only then closes with OK. GetBlkFilePath returns that path, or the
 * constructor's path if OK never completed.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DataExtraction;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
   /// <summary>
   /// The publish block-template dialog: lists the drawings the template takes its blocks from and saves the
   /// data-extraction settings, with those drawings, to the block-template file (.dxe) the user chooses.
   /// </summary>
   public class PublishBlockTemplateDialog : Form
   {
      DxExtractionSettings mDxSetting;
      string mBlkFilePath;
      Label label1 = new Label();
      ListBox drawingList = new ListBox();
      Label label2 = new Label();
      TextBox fileTextBox = new TextBox();
      Button browseButton = new Button();
      Button okButton = new Button();
      Button cancelButton = new Button();

      public PublishBlockTemplateDialog(DxExtractionSettings dxSetting, StringCollection dwgList, string blkFile, bool bEdit)
      {
         // a block template named for editing may not exist yet: it is then made anew
         mDxSetting = dxSetting ?? new DxExtractionSettings();
         mBlkFilePath = blkFile;
         InitializeComponent();
         Text = LocalResources.GetString(bEdit ? "TitleEdit" : "TitleNew");
         foreach (string dwg in dwgList)
            drawingList.Items.Add(dwg);
         fileTextBox.Text = blkFile;
      }

      /// <summary>
      /// Bounds are set before ApplyResources, so a localized resource that defines a control's
      /// location or size overrides the numbers given here.
      /// </summary>
      void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(PublishBlockTemplateDialog));
         Add(resources, label1, "label1", 12, 12, 460, 20);
         Add(resources, drawingList, "drawingList", 12, 34, 460, 160);
         Add(resources, label2, "label2", 12, 204, 460, 20);
         Add(resources, fileTextBox, "fileTextBox", 12, 226, 420, 24);
         Add(resources, browseButton, "browseButton", 438, 225, 34, 26);
         Add(resources, okButton, "okButton", 316, 264, 75, 28);
         Add(resources, cancelButton, "cancelButton", 397, 264, 75, 28);
         browseButton.Click += new EventHandler(browseButton_Click);
         okButton.Click += new EventHandler(okButton_Click);
         cancelButton.DialogResult = DialogResult.Cancel;
         AcceptButton = okButton;
         CancelButton = cancelButton;
         ClientSize = new System.Drawing.Size(484, 304);
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MaximizeBox = false;
         MinimizeBox = false;
         StartPosition = FormStartPosition.CenterScreen;
      }

      void Add(ComponentResourceManager resources, Control control, string name, int x, int y, int width, int height)
      {
         control.Name = name;
         control.SetBounds(x, y, width, height);
         resources.ApplyResources(control, name);
         Controls.Add(control);
      }

      void browseButton_Click(object sender, EventArgs e)
      {
         using (SaveFileDialog dlg = new SaveFileDialog())
         {
            dlg.Filter = LocalResources.GetString("FileFilter");
            dlg.FileName = fileTextBox.Text;
            if (dlg.ShowDialog(this) == DialogResult.OK)
               fileTextBox.Text = dlg.FileName;
         }
      }

      void okButton_Click(object sender, EventArgs e)
      {
         // A blank or whitespace-only path keeps the dialog open and shows no message.
         if (fileTextBox.Text.Trim().Length == 0)
            return;
         IDxFileList fileList = mDxSetting.DrawingDataExtractor.Settings.DrawingList;
         // Both files and folders are cleared, so the saved template refers only to the drawings
         // listed in this dialog.
         fileList.Files.Clear();
         fileList.Folders.Clear();
         foreach (string dwg in drawingList.Items)
            fileList.Files.Add(new DxFileReference(dwg));
         // A relative path is resolved against the current directory.
         mBlkFilePath = Path.GetFullPath(fileTextBox.Text.Trim());
         // If Save throws, DialogResult is never set and the dialog stays open.
         mDxSetting.Save(mBlkFilePath);
         DialogResult = DialogResult.OK;
      }

      public string GetBlkFilePath()
      {
         return mBlkFilePath;
      }
   }
}
