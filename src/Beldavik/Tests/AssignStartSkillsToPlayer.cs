/*
 * On Start, equips each class's listed skill IDs into the SkillManager on PlayerController's
 * GameObject, using each array index as the slot number. The three loops are identical apart from
 * the class and the array they read.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class AssignStartSkillsToPlayer : MonoBehaviour
    {
        /// <summary>
        /// If NUMBER_OF_SKILL_SLOTS were 4, a six-entry array would equip elements 0 to 3 into
        /// slots 0 to 3 and ignore the last two.
        /// </summary>
        public int[] warriorSkills;
        public int[] rangerSkills;
        public int[] mageSkills;

        private void Start()
        {
            SkillManager skillManager = PlayerController.GetGameObject().GetComponent<SkillManager>();
            for (int i = 0; i < warriorSkills.Length; ++i)
            {
                // Only the first four entries are used. The index is the slot, so list order decides
                // the input slot.
                if (i >= SkillManager.NUMBER_OF_SKILL_SLOTS)
                {
                    break;
                }

                skillManager.EquipSkill(
                    PlayerClassType.Warrior,
                    warriorSkills[i],
                    i);
            }

            // The same slot cap and index-to-slot mapping apply for the Ranger.
            for (int i = 0; i < rangerSkills.Length; ++i)
            {
                if (i >= SkillManager.NUMBER_OF_SKILL_SLOTS)
                {
                    break;
                }

                skillManager.EquipSkill(
                    PlayerClassType.Ranger,
                    rangerSkills[i],
                    i);
            }

            // The same slot cap and index-to-slot mapping apply for the Mage.
            for (int i = 0; i < mageSkills.Length; ++i)
            {
                if (i >= SkillManager.NUMBER_OF_SKILL_SLOTS)
                {
                    break;
                }

                skillManager.EquipSkill(
                    PlayerClassType.Mage,
                    mageSkills[i],
                    i);
            }
        }
    }
}
