using UnityEngine;

/// <summary>
/// The damage rules: who may damage whom, and how much a hit does from the attacker's and the
/// defender's stats. The Calculate methods apply the damage they work out.
/// </summary>
public static class RPGUtils
{
    /// <summary>
    /// Where the faction table (a FactionSettings asset) is loaded from.
    /// </summary>
    public const string FACTION_SETTINGS_PATH = "Data/faction_settings";

    /// <summary>
    /// The most armor or magic resistance takes off a hit, in percent, for characters without a
    /// class of their own.
    /// </summary>
    public const int MAX_DAMAGE_REDUCTION = 75;

    /// <summary>
    /// Nobody damages itself or an ally; enemies and neutral characters can be damaged.
    /// </summary>
    public static bool IsAllowedToDoDamage(Character attacker, Character defender)
    {
        if (attacker == defender)
        {
            return false;
        }

        FactionSettings factionSettings = Resources.Load<FactionSettings>(FACTION_SETTINGS_PATH);
        return !factionSettings.AreCharactersAllies(attacker, defender);
    }

    /// <summary>
    /// A weapon's hit: the attacker's physical and magical damage ranges and its elemental damage.
    /// </summary>
    public static void CalculateStandardDamage(Character defender, Character attacker, AttackHitInfo hitInfo, out int damage, out bool isCritical)
    {
        ICharacterStats stats = attacker.Stats;
        int physical = FORMULA_PhysicalDamage(stats.AttackPower, Random.Range(stats.PhysicalDamage.min, stats.PhysicalDamage.max + 1));
        int magical = FORMULA_MagicalDamage(stats.SpellPower, Random.Range(stats.MagicalDamage.min, stats.MagicalDamage.max + 1));
        int elemental = ReduceElemental(defender, ElementalDamage.Fire, FORMULA_ElementalDamage(stats.SpellPower, stats.FireDamage))
            + ReduceElemental(defender, ElementalDamage.Ice, FORMULA_ElementalDamage(stats.SpellPower, stats.IceDamage))
            + ReduceElemental(defender, ElementalDamage.Earth, FORMULA_ElementalDamage(stats.SpellPower, stats.EarthDamage))
            + ReduceElemental(defender, ElementalDamage.Lightning, FORMULA_ElementalDamage(stats.SpellPower, stats.LightningDamage));

        ApplyDamage(defender, attacker, hitInfo, Reduce(physical, AttackType.Physical, defender) + Reduce(magical, AttackType.Magical, defender) + elemental,
            out damage, out isCritical);
    }

    /// <summary>
    /// A hit of a given base damage of one attack type, plus a share of one element.
    /// </summary>
    public static void CalculateStandardDamage(Character defender, Character attacker, AttackHitInfo hitInfo, AttackType attackType, int attackDamage,
        ElementalDamage elementType, int elementalDamage, out int damage, out bool isCritical)
    {
        ICharacterStats stats = attacker.Stats;
        int attack = attackType == AttackType.Physical
            ? FORMULA_PhysicalDamage(stats.AttackPower, attackDamage)
            : FORMULA_MagicalDamage(stats.SpellPower, attackDamage);
        int elemental = ReduceElemental(defender, elementType, FORMULA_ElementalDamage(stats.SpellPower, elementalDamage));

        ApplyDamage(defender, attacker, hitInfo, Reduce(attack, attackType, defender) + elemental, out damage, out isCritical);
    }

    /// <summary>
    /// Each point of attack power adds a tenth of the base damage.
    /// </summary>
    public static int FORMULA_PhysicalDamage(int attackPower, int baseDamage)
    {
        return baseDamage * (10 + attackPower) / 10;
    }

    /// <summary>
    /// Each point of spell power adds a tenth of the base damage.
    /// </summary>
    public static int FORMULA_MagicalDamage(int spellPower, int baseDamage)
    {
        return baseDamage * (10 + spellPower) / 10;
    }

    public static int FORMULA_ElementalDamage(int spellPower, int elementalDamage)
    {
        return elementalDamage * (10 + spellPower) / 10;
    }

    /// <summary>
    /// The percentage armor takes off physical damage: 100 armor halves it, and more gives less
    /// and less, up to the maximum.
    /// </summary>
    public static int FORMULA_PhysicalReduction(int armor, int maxDamageReduction)
    {
        return Mathf.Min(armor * 100 / (armor + 100), maxDamageReduction);
    }

    public static int FORMULA_MagicalReduction(int magicResistance, int maxDamageReduction)
    {
        return Mathf.Min(magicResistance * 100 / (magicResistance + 100), maxDamageReduction);
    }

    private static int Reduce(int damage, AttackType attackType, Character defender)
    {
        int reduction = attackType == AttackType.Physical
            ? FORMULA_PhysicalReduction(defender.Stats.Armor, MAX_DAMAGE_REDUCTION)
            : FORMULA_MagicalReduction(defender.Stats.MagicResistance, MAX_DAMAGE_REDUCTION);
        return damage - damage * reduction / 100;
    }

    private static int ReduceElemental(Character defender, ElementalDamage elementType, int damage)
    {
        int resistance = 0;
        switch (elementType)
        {
            case ElementalDamage.Fire: resistance = defender.Stats.FireResistance; break;
            case ElementalDamage.Ice: resistance = defender.Stats.IceResistance; break;
            case ElementalDamage.Earth: resistance = defender.Stats.EarthResistance; break;
            case ElementalDamage.Lightning: resistance = defender.Stats.LightningResistance; break;
        }
        return damage - damage * resistance / 100;
    }

    /// <summary>
    /// Rolls the critical hit, applies the damage multiplier and a block, deals the damage and
    /// gives the attacker its life on hit. A dead defender takes nothing.
    /// </summary>
    private static void ApplyDamage(Character defender, Character attacker, AttackHitInfo hitInfo, int baseDamage, out int damage, out bool isCritical)
    {
        damage = 0;
        isCritical = false;
        if (defender.Health <= 0)
        {
            return;
        }

        ICharacterStats stats = attacker.Stats;
        isCritical = Random.Range(0, 100) < stats.CriticalChance;
        damage = isCritical ? baseDamage * (100 + stats.CriticalDamage) / 100 : baseDamage;
        damage = (int)(damage * stats.DamageMultiplier);

        // Only a hit from the front or the flank can be blocked.
        if (defender.IsBlocking && hitInfo.canBeBlocked && (hitInfo.direction == AttackDirection.Front || hitInfo.direction == AttackDirection.Flank))
        {
            damage -= damage * defender.Stats.BlockReduction / 100;
        }

        defender.TakeDamage(attacker, damage);

        if (damage > 0 && stats.LifeOnHit > 0)
        {
            attacker.Heal(stats.LifeOnHit);
        }
    }

    public static bool AreCharactersEnemies(Character a, Character b)
    {
        return Resources.Load<FactionSettings>(FACTION_SETTINGS_PATH).AreCharactersEnemies(a, b);
    }

    public static bool AreCharactersNeutral(Character a, Character b)
    {
        return Resources.Load<FactionSettings>(FACTION_SETTINGS_PATH).AreCharactersNeutral(a, b);
    }

    /// <summary>
    /// A skill's hit: a base damage of one attack type, an element's damage, or both; it can't be
    /// blocked.
    /// </summary>
    public static void CalculateSkillDamage(Character defender, Character attacker, AttackType? attackType, int attackDamage,
        ElementalDamage? elementType, int elementalDamage, out int damage, out bool isCritical)
    {
        ICharacterStats stats = attacker.Stats;
        int total = 0;
        if (attackType.HasValue)
        {
            int attack = attackType.Value == AttackType.Physical
                ? FORMULA_PhysicalDamage(stats.AttackPower, attackDamage)
                : FORMULA_MagicalDamage(stats.SpellPower, attackDamage);
            total += Reduce(attack, attackType.Value, defender);
        }
        if (elementType.HasValue)
        {
            total += ReduceElemental(defender, elementType.Value, FORMULA_ElementalDamage(stats.SpellPower, elementalDamage));
        }

        ApplyDamage(defender, attacker, new AttackHitInfo { attacker = attacker }, total, out damage, out isCritical);
    }

    /// <summary>
    /// A tick of burning or poison: the damage less the defender's fire or poison resistance, with
    /// no critical hit. A dead defender takes nothing.
    /// </summary>
    public static void CalculateStatusEffectDamage(Character defender, Character attacker, StatusEffect effect, int damage, out int damageDone)
    {
        int resistance = effect == StatusEffect.Burning ? defender.Stats.FireResistance : defender.Stats.PoisonResistance;
        damageDone = 0;
        if (defender.Health > 0)
        {
            damageDone = damage - damage * resistance / 100;
            defender.TakeDamage(attacker, damageDone);
        }
    }
}
