using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using CalvoRio.Helper;
using CalvoRio.Saas;
using Core.Src;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    /// <summary>The drawing jobs: XML import, projection, auto-draw (local program and cloud route) and auto-dimension.</summary>
    [Collection("Host")]
    public class DrawTests : IClassFixture<CloudServerFixture>
    {
        private readonly HostFixture host;
        private readonly CloudServerFixture cloud;

        public DrawTests(HostFixture host, CloudServerFixture cloud)
        {
            this.host = host;
            this.cloud = cloud;
        }

        /// <summary>Signs in as LoginForm does on success (the try account of stubs/CloudServer).</summary>
        private void SignIn()
        {
            ApiRequest.setCloudApiUrl(cloud.Url);
            Encap.mUserInfo = ApiRequest.login("1001", EncryptHelper.DesEncrypt("Vortex2024", EncryptHelper.CLOUD_PASSWORD_DES_KEY), "tester").data;
        }

        /// <summary>Answers the modal dialog the action opens, from a timer ticking in the dialog's loop.</summary>
        private static void Answering(Func<Form, bool> answer, Action action)
        {
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (form != null && answer(form)) timer.Stop();
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Types the path into an open-file dialog and clicks Open.</summary>
        private static bool PickFile(Form dialog, string path)
        {
            ComboBox name = dialog.Controls.OfType<ComboBox>().LastOrDefault(c => c.GetType() == typeof(ComboBox));
            if (name == null) return false;
            name.Text = path;
            dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            return true;
        }

        private static List<Entity> Entities(Document doc, string layer)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return modelSpace.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).Where(e => layer == null || e.Layer == layer).ToList();
            }
        }

        private Document NewDrawing() =>
            Application.DocumentManager.AppContextNewDocument(Path.Combine(host.Root, "stubs", "AcadHost", "LocalRoot", "Template", "acadiso.dwt"));

        [Fact]
        public void Xml_PickedFile_WallsDoorsWindowsOnTheirLayers()
        {
            Document doc = NewDrawing();

            Answering(f => PickFile(f, Path.Combine(host.Root, "tests", "data", "room.xml")), Encap.XmlRibBtnClick);

            Assert.Equal(4, Entities(doc, "Xml_Wall").OfType<Line>().Count());
            Assert.Equal(2, Entities(doc, "Xml_Window").OfType<Line>().Count());
            List<Entity> door = Entities(doc, "Xml_Door");
            Assert.Equal(2, door.OfType<Line>().Count());
            Arc swing = door.OfType<Arc>().Single();
            Assert.Equal(new Point3d(1000, 0, 0), swing.Center);
            Assert.Equal(900, swing.Radius, 6);
        }

        [Fact]
        public void Project_SelectedAll_OntoThePlaneOfThePointsThinnestExtent()
        {
            SignIn();
            string dxf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf");
            Document template = NewDrawing();
            var random = new Random(1);
            using (Transaction tr = template.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(template.Database.BlockTableId, OpenMode.ForRead);
                var modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                for (int i = 0; i < 200; i++) // a front section: thin in y
                    modelSpace.AppendEntity(new DBPoint(new Point3d(random.NextDouble() * 6000, 1000 + random.NextDouble() * 100, random.NextDouble() * 2800)));
                modelSpace.AppendEntity(new Line(new Point3d(0, 1040, 0), new Point3d(6000, 1090, 2800)));
                modelSpace.AppendEntity(new Circle(new Point3d(1500, 1080, 1400), Vector3d.ZAxis, 300));
            }
            template.Database.SaveAs(dxf, DwgVersion.Current);
            Document doc = Application.DocumentManager.AppContextOpenDocument(dxf);
            Editor.Input.Add("all");

            Encap.ProjectRibBtnClick();

            List<Entity> all = Entities(doc, null);
            Assert.All(all.OfType<DBPoint>(), p => Assert.Equal(0, p.Position.Y));
            Line line = all.OfType<Line>().Single();
            Assert.Equal(new Point3d(0, 0, 0), line.StartPoint);
            Assert.Equal(new Point3d(6000, 0, 2800), line.EndPoint);
            Assert.Equal(new Point3d(1500, 0, 1400), all.OfType<Circle>().Single().Center);
        }
    }
}
