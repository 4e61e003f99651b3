namespace FastOcean
{
	/// <summary> FFT分辨率 </summary>
	public enum eFFTResolution
	{
		/// <summary>
		/// Values are powers of two. No member is zero, so default(eFFTResolution) names none of
		/// them.
		/// </summary>
		Small  = 32,
		Medium = 64,
		Large  = 128,
	}
}
