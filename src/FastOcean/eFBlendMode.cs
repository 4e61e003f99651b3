namespace FastOcean
{
	/// <summary> 折射混合模式 </summary>
	public enum eFBlendMode 
	{
		/// <summary>
		/// Depth is zero, so an uninitialized field defaults to depth-based blending.
		/// </summary>
		Depth = 0,  // 根据深度不同的值来混合
		Alpha,		// 根据alpha来混合
		None,		// 不使用混合颜色
	}
}
