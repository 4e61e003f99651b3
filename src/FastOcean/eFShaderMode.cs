namespace FastOcean
{
	/// <summary> 水面Shader模式 </summary>
	public enum eFShaderMode
	{
        /// <summary>
        /// Fast is zero, so an unset field uses the BumpWater materials.
        /// </summary>
        Fast = 0,	// 快速模式：    使用 FastOcean/BumpWater/{Reflection,Refractive} 材质
        High,		// 高质量模式：  使用 FastOcean/Water/{Reflection,Refractive} 材质
        FFT,		// 完美质量模式：使用 FastOcean/FFTWater/{Reflection,Refractive} 材质
	}
}
