/*
 * Colours and texts for item screens: a name colour by the item's tier (usable items always
 * white), a level colour that warns while the player is below the item's required level, and its
 * stats as signed lines. RenderItemStats writes only non-zero stats through Line, one per line in
 * a fixed order, and trims the last line break so the text ends without an empty line.
 */
using System.Text;
using UnityEngine;

namespace Beldavik.UI
{
    /// <summary>
    /// How the item screens show an item: its name in its tier's colour, its level in red while the
    /// player's level is below it, and its stats one per line.
    /// </summary>
    public static class UITextUtils
    {
        /// <summary>
        /// Indexed by the item's tier as an integer, so the four entries cover tiers 0 to 3 in
        /// order.
        /// </summary>
        private static readonly Color[] s_tierColors = { Color.white, new Color(0.2f, 0.8f, 0.2f), new Color(0.3f, 0.5f, 1f), Color.yellow };

        public static Color GetItemNameColor(UsableItem item)
        {
            return Color.white;
        }

        public static Color GetItemNameColor(EquipableItem item)
        {
            return s_tierColors[(int)item.tier];
        }

        public static Color GetItemLevelColor(UsableItem item)
        {
            return LevelColor(item.requiredLevel);
        }

        public static Color GetItemLevelColor(EquipableItem item)
        {
            return LevelColor(item.requiredLevel);
        }

        public static string RenderItemStats(UsableItem item)
        {
            StringBuilder text = new StringBuilder();
            Line(text, item.health, "Health");
            Line(text, item.energy, "Energy");
            Line(text, item.buffAttackPower, "Attack Power");
            Line(text, item.buffSpellPower, "Spell Power");
            Line(text, item.buffArmor, "Armor");
            Line(text, item.buffMagicResistance, "Magic Resistance");
            Line(text, item.airRestore, "Air");
            return text.ToString().TrimEnd();
        }

        public static string RenderItemStats(EquipableItem item)
        {
            StringBuilder text = new StringBuilder();
            // A damage range is shown only when its maximum is above 0, as for example "3-7
            // Physical Damage".
            if (item.physicalDamage.max > 0)
            {
                text.AppendFormat("{0}-{1} Physical Damage\n", item.physicalDamage.min, item.physicalDamage.max);
            }
            if (item.magicalDamage.max > 0)
            {
                text.AppendFormat("{0}-{1} Magical Damage\n", item.magicalDamage.min, item.magicalDamage.max);
            }
            Line(text, item.fireDamage, "Fire Damage");
            Line(text, item.iceDamage, "Ice Damage");
            Line(text, item.earthDamage, "Earth Damage");
            Line(text, item.lightningDamage, "Lightning Damage");
            Line(text, item.attackPower, "Attack Power");
            Line(text, item.attackSpeed, "Attack Speed");
            Line(text, item.spellPower, "Spell Power");
            Line(text, item.armor, "Armor");
            Line(text, item.magicResistance, "Magic Resistance");
            Line(text, item.healthBonus, "Health");
            Line(text, item.energyBonus, "Energy");
            Line(text, item.healthRegeneration, "Health Regeneration");
            Line(text, item.energyRegeneration, "Energy Regeneration");
            Line(text, item.lifeOnHit, "Life on Hit");
            Line(text, item.criticalDamage, "% Critical Damage");
            Line(text, item.criticalChance, "% Critical Chance");
            Line(text, item.staggerChance, "% Stagger Chance");
            Line(text, item.blockReduction, "% Block Reduction");
            Line(text, item.fireResistance, "% Fire Resistance");
            Line(text, item.iceResistance, "% Ice Resistance");
            Line(text, item.earthResistance, "% Earth Resistance");
            Line(text, item.lightningResistance, "% Lightning Resistance");
            Line(text, item.stunResistance, "% Stun Resistance");
            Line(text, item.staggerResistance, "% Stagger Resistance");
            Line(text, item.poisonResistance, "% Poison Resistance");
            return text.ToString().TrimEnd();
        }

        private static Color LevelColor(int requiredLevel)
        {
            PlayerController player = PlayerController.GetInstance();
            // With no player the level shows white; otherwise it turns red only while the player's
            // level is below the required one, so level 4 against 5 is red and 5 against 5 is
            // white.
            return player != null && player.Character.Level < requiredLevel ? new Color(1f, 0.2f, 0.2f) : Color.white;
        }

        private static void Line(StringBuilder text, int value, string name)
        {
            // A zero stat writes no line at all.
            if (value != 0)
            {
                // The format puts a sign before every non-zero value: 5 gives "+5 Armor" and -3
                // gives "-3 Armor".
                text.AppendFormat("{0:+0;-0} {1}\n", value, name);
            }
        }
    }
}
