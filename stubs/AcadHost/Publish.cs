// Host example: AutoCAD's publish part for the block-template module (006_PublishUi, AcDxPublishUi.dll, loaded from
// the command line). Host command  PUBLISHBLKTEMPLATE <template.dxe | -> [drawing ...]  (space separated) calls the
// procedure the module registered with AcPublishServices, as Publish's block-template option does: with a .dxe to
// edit it, with - to make a new one; it prints the block-template file the procedure returns.
using System;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.Publishing;

namespace AcadHost
{
    public static partial class Program
    {
        private static readonly bool publishBlkTemplate = Register("PUBLISHBLKTEMPLATE", arg =>
        {
            InvokePublishBlockTemplateDialog proc = AcPublishServices.InvokePublishBlockTemplateDialogProc;
            if (proc == null) { Console.WriteLine("No block-template dialog registered: load AcDxPublishUi.dll."); return; }
            string[] words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string blkFile = words.Length > 0 && words[0] != "-" ? words[0] : "";
            var dwgList = new StringCollection();
            dwgList.AddRange(words.Skip(1).ToArray());
            bool saved = proc(dwgList, blkFile, blkFile != "", out string savedBlkFile);
            Console.WriteLine(saved ? $"Block template saved: {savedBlkFile}" : "No block template saved.");
        });
    }
}
