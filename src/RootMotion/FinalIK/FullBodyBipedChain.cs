namespace RootMotion.FinalIK
{

	// enums that determine bone mapping for IK solvers
	
	/// <summary>
	/// FullBodyBiped effector chains.
	/// </summary>
	[System.Serializable]
	public enum FullBodyBipedChain {

		/// <summary>
		/// Limbs only. There is no body chain, unlike FullBodyBipedEffector, which starts with
		/// Body.
		/// </summary>
		LeftArm, 
		RightArm, 
		LeftLeg, 
		RightLeg, 
	}
}
