// Stand-in for AutoCAD's viewport table (Autodesk.AutoCAD.DatabaseServices): the tiled viewports of the active
// configuration all bear the name *Active, so unlike the other symbol tables a name may repeat here.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class ViewportTable
    {
        public ObjectId Add(ViewportTableRecord record)
        {
            Database.Register(record);
            record.OwnerId = ObjectId;
            mRecords.Add(record);
            return record.ObjectId;
        }
    }
}
