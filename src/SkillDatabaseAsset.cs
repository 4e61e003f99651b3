/*
 * An asset of per-class skill lists. SkillDatabase caches them, and their order sets the save-data
 * index order.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Brightforge Studio/Skill Database")]
public class SkillDatabaseAsset : ScriptableObject
{
    // Exposed Variables
    public List<Skill> warriorSkills;
    public List<Skill> rangerSkills;
    public List<Skill> mageSkills;
}
