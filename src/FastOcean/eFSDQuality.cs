namespace FastOcean
{
	/// <summary> 船只描边质量 </summary>
	public enum eFSDQuality
	{
		/// <summary>
		/// High is zero, so an unset field gets the mode its note warns may cost performance.
		/// </summary>
		High = 0,	// 此模式下水面部分进行模糊，适合单船只情况模式（但是可能会影响性能）
		Medium,		// 折中方法：所有船只被模糊图遮挡，没有被其他非水面模糊影响
		Low,		// 性能优先：所有船只都遮挡，但是被水面和其他非水面模糊影响
	}
}
