namespace FastOcean
{
	/// <summary> 视点与水面位置关系 </summary>
	public enum eFUnderWater
	{
		/// <summary>
		/// Members run from fully above to fully below the surface. Reordering changes what any
		/// ordinal comparison means.
		/// </summary>
		Above = 0,		 // 镜头完全在水面上
		AboveIntersect,  // 镜头恰好与水面接触
		UnderIntersect,  // 镜头进入水面内
		Under,			 // 镜头完全在水面下面
	}
}
