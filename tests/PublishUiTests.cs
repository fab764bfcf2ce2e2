// Tests of 006_PublishUi (AutoCAD's publish block-template module): the procedure MyApplication.Initialize registers
// with AcPublishServices, called as publish calls it; the modal dialog is driven from a timer as a user would.
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcDxPublishUi;
using Autodesk.AutoCAD.DataExtraction;
using Autodesk.AutoCAD.Publishing;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    /// <summary>
    /// Sharing the "Host" collection keeps these tests from running alongside the other host tests.
    /// </summary>
    [Collection("Host")]
    public class PublishUiTests
    {
        /// <summary>
        /// Each test's drawings and templates are made under this folder.
        /// </summary>
        static readonly string Tmp = Path.Combine(Path.GetTempPath(), "VORTEX-PublishUiTests");

        /// <summary>
        /// xUnit builds a new instance for each test, so the folder is emptied and recreated before
        /// every test.
        /// </summary>
        public PublishUiTests(HostFixture host)
        {
            if (Directory.Exists(Tmp)) Directory.Delete(Tmp, true);
            Directory.CreateDirectory(Tmp);
        }

        // Calls the registered procedure; when the dialog shows, notes the drawings it lists, types fileName (if
        // given) into its file box and presses OK.
        static bool Publish(StringCollection dwgList, string blkFile, string fileName, out string[] listed, out string saved)
        {
            // Registers the block-template procedure with AcPublishServices before it is invoked
            // below.
            new MyApplication().Initialize();
            string[] shown = null;
            // Polls every 100 ms until the dialog is open. The modal dialog's loop keeps
            // dispatching the ticks.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dlg = System.Windows.Forms.Application.OpenForms.OfType<PublishBlockTemplateDialog>().FirstOrDefault();
                if (dlg == null) return;
                // Stops at the first sighting, so the dialog is read and confirmed only once.
                timer.Stop();
                // The listed drawings are copied before OK closes the dialog.
                shown = ((ListBox)dlg.Controls["drawingList"]).Items.Cast<string>().ToArray();
                if (fileName != null) dlg.Controls["fileTextBox"].Text = fileName;
                ((Button)dlg.AcceptButton).PerformClick();
            };
            timer.Start();
            // The finally block disposes the timer and fills listed even when the call throws.
            // saved comes back from the publish procedure.
            try { return AcPublishServices.InvokePublishBlockTemplateDialogProc(dwgList, blkFile, true, out saved); }
            finally { timer.Dispose(); listed = shown; }
        }

        /// <summary>
        /// Creates any parent folder a nested name such as "more/section.dwg" needs. A tiny text
        /// body is enough for the file to exist.
        /// </summary>
        static string Touch(string name)
        {
            string path = Path.Combine(Tmp, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "0\nEOF\n");
            return path;
        }

        [Fact]
        public void EditTemplate_ListsItsDrawings_SavesChosenFile()
        {
            string other = Touch("other.dwg"), plan = Touch("plan.dwg"), section = Touch("more/section.dwg");
            string dxe = Path.Combine(Tmp, "template.dxe"), blocks = Path.Combine(Tmp, "blocks.dxe");
            // The template lists plan.dwg relative to its own folder, gone.dwg, which does not
            // exist, and Drawing1.dwt. It also lists one folder with section.dwg selected.
            File.WriteAllText(dxe, "{\"ExtractFlags\":5,\"DrawingList\":{\"Files\":[\"plan.dwg\",\"gone.dwg\",\"Drawing1.dwt\"]," +
                $"\"Folders\":[{{\"Folder\":\"{Tmp}/more\",\"SelectedFiles\":[\"{section}\"]}}]}}}}");

            // The given drawing comes first. Typing blocks makes the template get saved to a new
            // file.
            bool ok = Publish(new StringCollection { other }, dxe, blocks, out string[] listed, out string saved);

            // relative files resolved against the .dxe's folder, missing ones left out, the template is the new drawing
            string current = Path.GetFileName(AcApp.DocumentManager.MdiActiveDocument.Name);
            // The resolved order is other, plan, the current new drawing in place of Drawing1.dwt,
            // then section. gone.dwg is absent.
            Assert.Equal(new[] { other, plan, current, section }, listed);
            Assert.True(ok);
            Assert.Equal(blocks, saved);
            // Reloading the saved file gives back the same drawing list the dialog showed.
            Assert.Equal(listed, DxExtractionSettings.FromFile(saved, false, true).DrawingDataExtractor.Settings.DrawingList.Files.Select(f => f.ToString()));
        }

        [Fact]
        public void EditMissingTemplate_ListsGivenDrawings_SavesItAnew()
        {
            // missing.dxe is never created beforehand.
            string plan = Touch("plan.dwg"), dxe = Path.Combine(Tmp, "missing.dxe");

            bool ok = Publish(new StringCollection { plan }, dxe, null, out string[] listed, out string saved);

            Assert.Equal(new[] { plan }, listed);
            Assert.True(ok);
            // With no file name typed, the template is saved at the path it was asked to edit,
            // which creates it.
            Assert.Equal(dxe, saved);
            Assert.True(File.Exists(dxe));
        }
    }
}
