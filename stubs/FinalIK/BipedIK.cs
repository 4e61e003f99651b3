// Replacement for Final IK's BipedIK and GrounderBipedIK (RootMotion.FinalIK): the game only switches
// them on and off (foot IK on the player's model); the limb and ground solving of the real components
// needs the engine's animated skeleton, which the stand-in has not, so they keep only their enabled state.
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class BipedIK : MonoBehaviour
	{
	}

	public class GrounderBipedIK : MonoBehaviour
	{
	}
}
