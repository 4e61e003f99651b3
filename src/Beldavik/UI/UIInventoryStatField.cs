/*
 * Renders one character stat into a UI text by filling a per-stat format string with values read
 * from the current player class. Initialize must run first to pick the stat and its format.
 * OnPlayerClassChanged then stores the class and redraws, and UpdateContent can be called again
 * later to refresh from the same class. Damage stats show the midpoint of a computed range, while
 * armor and magic resistance also supply a derived reduction as a second format argument.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class UIInventoryStatField : MonoBehaviour
    {
        [SerializeField]
        private Text m_statContentText;

        /// <summary>
        /// Selects which case of UpdateContent fills the text.
        /// </summary>
        private CharacterStatID m_statID;
        /// <summary>
        /// Composite format string for string.Format: {0} gets the main value and, for armor and
        /// magic resistance, {1} gets the reduction.
        /// </summary>
        private string m_contentFormat;

        private PlayerClass m_playerClass;

        public void Initialize(CharacterStatID statID, string contentFormat)
        {
            this.m_statID = statID;
            // Turns the two-character sequence backslash-n into a real line break, so format
            // strings written with escaped newlines render on separate lines.
            this.m_contentFormat = contentFormat.Replace("\\n", "\n");
        }

        public void OnPlayerClassChanged(PlayerClass playerClass)
        {
            this.m_playerClass = playerClass;
            this.UpdateContent();
        }

        public void UpdateContent()
        {
            // Reads from the stored class, so OnPlayerClassChanged must have run at least once
            // before this is called.
            ICharacterStats stats = this.m_playerClass.Stats;

            switch (this.m_statID)
            {
                case CharacterStatID.PhysicalDamage:
                {
                    int min = RPGUtils.FORMULA_PhysicalDamage(stats.AttackPower, stats.PhysicalDamage.min);
                    int max = RPGUtils.FORMULA_PhysicalDamage(stats.AttackPower, stats.PhysicalDamage.max);

                    // Shows the midpoint of the scaled range using integer division, e.g. min 10
                    // and max 15 display as 12.
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        (min + max) / 2);
                    break;
                }
                case CharacterStatID.MagicalDamage:
                {
                    int min = RPGUtils.FORMULA_MagicalDamage(stats.SpellPower, stats.MagicalDamage.min);
                    int max = RPGUtils.FORMULA_MagicalDamage(stats.SpellPower, stats.MagicalDamage.max);

                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        (min + max) / 2);
                    break;
                }
                case CharacterStatID.CriticalChance:
                {
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.CriticalChance);
                    break;
                }
                case CharacterStatID.MaxHealth:
                {
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.MaxHealth);

                    break;
                }
                case CharacterStatID.MaxEnergy:
                {
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.MaxEnergy);

                    break;
                }
                case CharacterStatID.Armor:
                {
                    // The second argument is derived from the armor value and the class's cap on
                    // damage reduction.
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.Armor,
                        RPGUtils.FORMULA_PhysicalReduction(stats.Armor, this.m_playerClass.MaxDamageReduction));

                    break;
                }
                case CharacterStatID.MagicResistance:
                {
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.MagicResistance,
                        RPGUtils.FORMULA_MagicalReduction(stats.MagicResistance, this.m_playerClass.MaxDamageReduction));

                    break;
                }
                case CharacterStatID.BlockReduction:
                {
                    this.m_statContentText.text = string.Format(
                        this.m_contentFormat,
                        stats.BlockReduction);

                    break;
                }
                default:
                {
                    // Any stat ID without its own case gets this fixed text instead of the format
                    // string.
                    this.m_statContentText.text = "Unknown\nStat";
                    break;
                }
            }
        }
    }
}
