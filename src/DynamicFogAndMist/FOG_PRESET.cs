/*
 * Fog presets from Clear to SandStorm, plus a separate Custom entry.
 */
namespace DynamicFogAndMist {
    public enum FOG_PRESET {
        Clear,
        Mist,
        WindyMist,
        GroundFog,
        Fog,
        HeavyFog,
        SandStorm,
        Custom
    }
}
