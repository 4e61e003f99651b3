using RAIN.Core;
using RAIN.Serialization;

/// <summary>
/// The ranged combat module of spell casters.
/// </summary>
[RAINSerializableClass, RAINElement("AIMagicCombatModule")]
public class AIMagicCombatModule : AIRangedCombatModule {
}
