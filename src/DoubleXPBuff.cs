/*
 * An item-only buff that lasts one hour. It sets the DoubleXP flag of the player's PlayerCharacter
 * component when applied and clears it when removed; the stats argument goes unused.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class DoubleXPBuff : Buff 
{	
	private const float DURATION = 3600.0f; // one hour

	public DoubleXPBuff() { }
	public DoubleXPBuff(UsableItem item) : base(item, DURATION) { }

	public override void Apply(CharacterStats characterStats)
	{
		var playerCharacter = PlayerController.GetGameObject().GetComponent<PlayerCharacter>();
		playerCharacter.DoubleXP = true;
	}
	
	public override void Remove(CharacterStats characterStats)
	{
		var playerCharacter = PlayerController.GetGameObject().GetComponent<PlayerCharacter>();
		playerCharacter.DoubleXP = false;
	}
}
