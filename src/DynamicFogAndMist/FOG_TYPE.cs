/*
 * Fog rendering variants, split into desktop and mobile kinds and by features such as sky haze,
 * ground-only fog or orthogonal views.
 */
using UnityEngine;

namespace DynamicFogAndMist {
    public enum FOG_TYPE {
        DesktopFogWithSkyHaze,
        MobileFogWithSkyHaze,
        MobileFogOnlyGround,
        DesktopFogPlusWithSkyHaze,
        MobileFogSimple,
        MobileFogBasic,
        MobileFogOrthogonal,
        DesktopFogPlusOrthogonal
    }
}
