namespace FastOcean
{
	/// <summary> 水下下视点与水的关系 </summary>
	public enum eFUnderWaterMode
	{
		/// <summary>
		/// Blend is zero, so an unset field uses the Below/BelowBlend rendering.
		/// </summary>
		Blend = 0,	// 特殊渲染方式： Below/BelowBlend
		Simple,		// 简单的方式：   Below/BelowSimple
		None		// 完全忽略问题：所有水下的视点与水的渲染关系
	}
}
