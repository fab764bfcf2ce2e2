/*
 * Implements the IProxy callbacks. WayPointReached flattens a waypoint's typed attributes into a
 * string map and forwards it to CipUtils. GetErrorInfo supplies no error details for any code.
 * GetJSCallbackFuncName maps a callback index to a JavaScript function name.
 */
using Autodesk.AutoCAD.Internal;
using CollaborationUtils;
using System;
using System.Collections.Generic;

namespace AppHomeInterop
{
    public class Proxy: IProxy
    {
        public override void WayPointReached(AdpWaypoint wp)
        {
            try
            {
                Dictionary<string, string> attributes = new();
                // Only string, bool and int attribute values are kept; an attribute of any other
                // type is skipped without notice.
                foreach (var key in wp.Attributes.Keys)
                {
                    // Each key is prefixed with the waypoint name, so an attribute IsCloud on
                    // waypoint OpenSheetSet becomes "OpenSheetSet.IsCloud" with the value "True".
                    string keyString = wp.Name + "." + key;
                    if (wp.isAttribute<string>(key))
                    {
                        string value = wp.getAttributeValue<string>(key);
                        attributes.Add(keyString, value);
                    }
                    else if (wp.isAttribute<bool>(key))
                    {
                        bool value = wp.getAttributeValue<bool>(key);
                        attributes.Add(keyString, value.ToString());
                    }
                    else if (wp.isAttribute<int>(key))
                    {
                        int value = wp.getAttributeValue<int>(key);
                        attributes.Add(keyString, value.ToString());
                    }   
                }

                // If CipUtils is not operational, the collected attributes are dropped and nothing
                // is sent.
                if (CipUtils.Instance().IsOperational())
                    CipUtils.Instance().WaypointReachedWithAttributes(wp.Name, null, attributes);
            }
            catch (Exception)
            {
                //no logger in appHomeInterop yet, just quit silently
            }
        }

        public override ErrorInfo GetErrorInfo(ReturnCode errorCode)
        {
            return null; 
        }

        public override string GetJSCallbackFuncName(JSCallbackIndex index)
        {
            switch (index)
            {
                case JSCallbackIndex.HomePageActivated:
                    return "acad_home.homePageActivated";
                default:
                    // Every index other than HomePageActivated maps to an empty string.
                    return String.Empty;
            }
        }
    }
}
