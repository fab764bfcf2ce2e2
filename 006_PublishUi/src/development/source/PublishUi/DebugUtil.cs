using System.Diagnostics;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
   internal static class DebugUtil
   {
      /// <summary>Asserts the condition in debug builds and hands it back.</summary>
      public static bool Verify(bool condition)
      {
         Debug.Assert(condition);
         return condition;
      }
   }
}
