/*
 * One row of a character stats panel. Initialize sets the label, the stat to show and two
 * composite format strings. Each player class change stores the class and refreshes the row.
 * UpdateContent reads the class's stats and, for the chosen stat ID, formats one or two numbers
 * into the value text. The tooltip is either formatted with a derived number or shown as the raw
 * tooltip string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class StatField : MonoBehaviour
    {
        [SerializeField]
        Text m_statNameText;

        [SerializeField]
        Text m_statValueText;

        [SerializeField]
        Text m_statTooltipText;

        /// <summary>
        /// Set once in Initialize; it selects the switch branch in UpdateContent.
        /// </summary>
        CharacterStatID m_statID;
        /// <summary>
        /// Composite format string: most stats fill only {0}, while the two damage-range stats fill
        /// {0} and {1}.
        /// </summary>
        string m_valueFormat;
        /// <summary>
        /// Formatted only for attack power, spell power, armor and magic resistance; every other
        /// stat shows it as written, so any placeholder in it stays as literal text.
        /// </summary>
        string m_tooltipFormat;
        /// <summary>
        /// Null until OnPlayerClassChanged runs, and UpdateContent dereferences it without a check.
        /// </summary>
        PlayerClass m_playerClass;

        /// <summary>
        /// Leaves the value and tooltip texts untouched; they are first filled on the first
        /// OnPlayerClassChanged.
        /// </summary>
        public void Initialize(CharacterStatID statID, string displayName, string valueFormat, string tooltipFormat)
        {
            m_statNameText.text = displayName;
            m_statID = statID;
            m_valueFormat = valueFormat;
            m_tooltipFormat = tooltipFormat;
        }

        public void OnPlayerClassChanged(PlayerClass playerClass)
        {
            // The class is stored before the refresh because UpdateContent reads it from this
            // field.
            m_playerClass = playerClass;
            UpdateContent();
        }

        /// <summary>
        /// Can be called again on its own to refresh after stats change, once a class has been set.
        /// A stat ID with no case leaves both texts as they were.
        /// </summary>
        public void UpdateContent()
        {
            var stats = m_playerClass.Stats;

            // Scratch values for the derived cases; each case that reads them assigns them first,
            // so the zero start never shows.
            int damageMin = 0;
            int damageMax = 0;

            int physicalReductionPct = 0;
            int magicalReductionPct = 0;

            switch (m_statID)
            {
                case CharacterStatID.AttackPower:
                    m_statValueText.text = string.Format(m_valueFormat, stats.AttackPower);
                    // The tooltip gets ten times the stat, so an attack power of 12 formats as
                    // 120.
                    m_statTooltipText.text = string.Format(m_tooltipFormat, stats.AttackPower * 10);
                    break;
                case CharacterStatID.AttackSpeed:
                    m_statValueText.text = string.Format(m_valueFormat, stats.AttackSpeed);
                    // The value is printed as stored, and the tooltip string is shown without
                    // formatting.
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.SpellPower:
                    m_statValueText.text = string.Format(m_valueFormat, stats.SpellPower);
                    m_statTooltipText.text = string.Format(m_tooltipFormat, stats.SpellPower * 10);
                    break;

                case CharacterStatID.Armor:
                    // The percent comes from RPGUtils using the armor value and the class's
                    // damage-reduction cap, while the value text still shows raw armor.
                    physicalReductionPct = RPGUtils.FORMULA_PhysicalReduction(stats.Armor, m_playerClass.MaxDamageReduction);
                    m_statValueText.text = string.Format(m_valueFormat, stats.Armor);
                    m_statTooltipText.text = string.Format(m_tooltipFormat, physicalReductionPct);
                    break;

                case CharacterStatID.MagicResistance:
                    // Uses the same reduction formula and cap as armor, fed with magic resistance
                    // instead.
                    magicalReductionPct = RPGUtils.FORMULA_PhysicalReduction(stats.MagicResistance, m_playerClass.MaxDamageReduction);
                    m_statValueText.text = string.Format(m_valueFormat, stats.MagicResistance);
                    m_statTooltipText.text = string.Format(m_tooltipFormat, magicalReductionPct);
                    break;

                case CharacterStatID.MaxHealth:
                    // Health, energy, regeneration and life-on-hit are shown as stored, with no
                    // conversion.
                    m_statValueText.text = string.Format(m_valueFormat, stats.MaxHealth);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.MaxEnergy:
                    m_statValueText.text = string.Format(m_valueFormat, stats.MaxEnergy);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.HealthRegenRate:
                    m_statValueText.text = string.Format(m_valueFormat, stats.HealthRegenRate);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.EnergyRegenRate:
                    m_statValueText.text = string.Format(m_valueFormat, stats.EnergyRegenRate);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.LifeOnHit:
                    m_statValueText.text = string.Format(m_valueFormat, stats.LifeOnHit);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.PhysicalDamage:
                    // Both ends of the base range go through the same formula with attack power,
                    // so the displayed range is the modified one rather than the stored min and
                    // max.
                    damageMin = RPGUtils.FORMULA_PhysicalDamage(stats.AttackPower, stats.PhysicalDamage.min);
                    damageMax = RPGUtils.FORMULA_PhysicalDamage(stats.AttackPower, stats.PhysicalDamage.max);
                    m_statValueText.text = string.Format(m_valueFormat, damageMin, damageMax);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.MagicalDamage:
                    // Mirrors the physical case, using spell power and the magical damage range.
                    damageMin = RPGUtils.FORMULA_MagicalDamage(stats.SpellPower, stats.MagicalDamage.min);
                    damageMax = RPGUtils.FORMULA_MagicalDamage(stats.SpellPower, stats.MagicalDamage.max);
                    m_statValueText.text = string.Format(m_valueFormat, damageMin, damageMax);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.FireDamage:
                    // Each elemental damage is a single value scaled by spell power through
                    // RPGUtils.
                    m_statValueText.text = string.Format(m_valueFormat, RPGUtils.FORMULA_ElementalDamage(stats.SpellPower, stats.FireDamage));
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.IceDamage:
                    m_statValueText.text = string.Format(m_valueFormat, RPGUtils.FORMULA_ElementalDamage(stats.SpellPower, stats.IceDamage));
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.EarthDamage:
                    m_statValueText.text = string.Format(m_valueFormat, RPGUtils.FORMULA_ElementalDamage(stats.SpellPower, stats.EarthDamage));
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.LightningDamage:
                    m_statValueText.text = string.Format(m_valueFormat, RPGUtils.FORMULA_ElementalDamage(stats.SpellPower, stats.LightningDamage));
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.CriticalDamage:
                    // Shown with 100 added, so a stored 50 appears as 150.
                    m_statValueText.text = string.Format(m_valueFormat, stats.CriticalDamage + 100);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.CriticalChance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.CriticalChance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.BlockReduction:
                    // From here to the end, each stat is printed as stored with a plain tooltip.
                    m_statValueText.text = string.Format(m_valueFormat, stats.BlockReduction);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.FireResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.FireResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.IceResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.IceResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.EarthResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.EarthResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.LightningResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.LightningResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.PoisonResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.PoisonResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.StunResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.StunResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.StaggerResistance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.StaggerResistance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;

                case CharacterStatID.StaggerChance:
                    m_statValueText.text = string.Format(m_valueFormat, stats.StaggerChance);
                    m_statTooltipText.text = m_tooltipFormat;
                    break;
            }
        }
    }
}
