/*
 * An item-only buff that lasts one hour. It sets the Inventory DoubleGold flag on the player's
 * game object when applied and clears it when removed, ignoring the stats passed in.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class DoubleGoldBuff : Buff 
{
	private const float DURATION = 3600.0f; // one hour

	public DoubleGoldBuff() { }
	public DoubleGoldBuff(UsableItem item) : base(item, DURATION) { }

	public override void Apply(CharacterStats characterStats)
	{
		var inventory = PlayerController.GetGameObject().GetComponent<Inventory>();
		inventory.DoubleGold = true;
	}
	
	public override void Remove(CharacterStats characterStats)
	{
		var inventory = PlayerController.GetGameObject().GetComponent<Inventory>();
		inventory.DoubleGold = false;
	}
}
