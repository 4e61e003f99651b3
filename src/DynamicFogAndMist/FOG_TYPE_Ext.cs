/*
 * Extension method that reports whether a fog type is one of five listed desktop-plus or mobile
 * variants; any other value returns false.
 */
using UnityEngine;

namespace DynamicFogAndMist
{
    static class FOG_TYPE_Ext
    {
        public static bool isPlus(this FOG_TYPE fogType)
        {
            return fogType == FOG_TYPE.DesktopFogPlusWithSkyHaze
               || fogType == FOG_TYPE.MobileFogSimple
               || fogType == FOG_TYPE.MobileFogBasic
               || fogType == FOG_TYPE.MobileFogOrthogonal
               || fogType == FOG_TYPE.DesktopFogPlusOrthogonal
               ;
        }
    }
}
