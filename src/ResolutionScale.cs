/*
 * Scales the screen resolution on Start when a saved global flag is set. The first call stores the
 * current width and height in PlayerPrefs, so later calls scale from those stored values, not from
 * an already reduced resolution.
 */
using UnityEngine;

using Beldavik.Saving;

/// <summary>
/// Render resolution setter.
/// </summary>
public class ResolutionScale : MonoBehaviour 
{
	/// <summary>
	/// Resolution scale in percent.
	/// </summary>
	[SerializeField, Range(25.0f, 100.0f)]
	private int m_resolutionScale = 50;

	private void Start ()
	{
		bool useLowerResolution = SaveSystem.GlobalState.Get<bool>("FXProHalfResolution", false);
		if (useLowerResolution)
		{
			// Dividing by 100.0f turns the percent into a fraction, so 50 gives 0.5f.
			SetResolutionScale(m_resolutionScale / 100.0f);
		}
	}

	private static void SetResolutionScale(float scale)
	{
		if (!PlayerPrefs.HasKey("ScreenResolutionWidth"))
		{
			PlayerPrefs.SetInt("ScreenResolutionWidth", Screen.currentResolution.width);
		}

		if (!PlayerPrefs.HasKey("ScreenResolutionHeight"))
		{
			PlayerPrefs.SetInt("ScreenResolutionHeight", Screen.currentResolution.height);
		}

		int resWidth = PlayerPrefs.GetInt("ScreenResolutionWidth");
		int resHeight = PlayerPrefs.GetInt("ScreenResolutionHeight");

		// For example, 1920x1080 stored at scale 0.5 gives 960x540.
		Screen.SetResolution((int)(resWidth * scale), 
							(int)(resHeight * scale), 
							Screen.fullScreen,
							Screen.currentResolution.refreshRate);
	}
}
