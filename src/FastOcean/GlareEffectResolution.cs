namespace FastOcean
{
	/// <summary> 眩光画面的分辨率 </summary>
	public enum GlareEffectResolution
	{
		/// <summary>
		/// Starts at 0, and each later member doubles the base size: 256, 512, 1024.
		/// </summary>
		Low =  0,  // 低分辨率： 256   * (256/视口高)
		Normal,	   // 标准分辨率：512  * (512/视口高)
		High,      // 高分辨率：1024 * (1024/视口高)因为是模糊图，所以非必要情况不建议使用高分辨率
	}
}
