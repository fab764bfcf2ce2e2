/*
 * Looks up strings by name in PublishBlockTemplateDialog's resources through one shared
 * ResourceManager. Unknown names give null.
 */
using System.Resources;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
   /// <summary>The module's strings, kept in PublishBlockTemplateDialog.resx.</summary>
   internal static class LocalResources
   {
      static ResourceManager mResources = new ResourceManager(typeof(PublishBlockTemplateDialog));

      public static string GetString(string name)
      {
         return mResources.GetString(name);
      }
   }
}
