namespace FastOcean
{
	/// <summary> 折射线条质量 </summary>
	public enum eCLQuality
	{
		/// <summary>
		/// The edge span doubles at each step down: 1, 2, 4.
		/// </summary>
		eCL_High = 0,	// 高：边缘跨度为1
		eCL_Medium,		// 中：边缘跨度为2
		eCL_Fast,		// 低：边缘跨度为4
	}
}
