using UnityEngine;

/// <summary>
/// Takes a character's status effects. Each Begin returns whether the effect was accepted; a
/// status only starts when it was.
/// </summary>
public interface IStatusEffectHandler
{
    bool OnStunBegin(Character attacker);
    void OnStunEnd();
    bool OnSlowDownBegin(Character attacker, int percentage);
    void OnSlowDownEnd();
    bool OnKnockDownBegin(Character attacker, Vector3 awayFrom);
    void OnKnockDownEnd();
}
