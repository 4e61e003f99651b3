namespace FastOcean
{
	/// <summary> 水面反射折射品质 </summary>
	public enum eFRWQuality
	{
		/// <summary>
		/// High is zero, so an unset field defaults to full reflection and refraction.
		/// </summary>
		High = 0,	// 高质量的反射和折射，包含下方部分反射（这里的反射折射适用于大部分情况）
		Medium,		// 中等质量的反射和折射，没有下方部分反射（忽略下方大部分情况，但是使用折射）
		Low,		// 低质量的反射和折射，根据情况需要调整诸如天空背景视角，或者忽略反折射（具体问题具体分析）
	}
}
