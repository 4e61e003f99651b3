namespace RootMotion.FinalIK
{

	/// <summary>
	/// Body effectors of the FBBIK solver.
	/// </summary>
	[System.Serializable]
	public enum FullBodyBipedEffector {
		
		/// <summary>
		/// Body is zero. Unity stores these as integers, so reordering shifts saved values.
		/// </summary>
		Body,
		LeftShoulder, 
		RightShoulder, 
		LeftThigh, 
		RightThigh, 
		LeftHand, 
		RightHand, 
		LeftFoot, 
		RightFoot
	}
}
