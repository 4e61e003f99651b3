/*
 * Spawn mode for an effect, either Static or OnDirection.
 */
namespace MagicalFX
{
	public enum SpawnMode
	{
		Static,
		OnDirection
	}
}
