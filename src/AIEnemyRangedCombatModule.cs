using RAIN.Core;
using RAIN.Serialization;

/// <summary>
/// The ranged combat module of enemy archers and riflemen.
/// </summary>
[RAINSerializableClass, RAINElement("AIEnemyRangedCombatModule")]
public class AIEnemyRangedCombatModule : AIRangedCombatModule {
}
