/*
 * Halves the screen resolution on start, keeping the fullscreen mode and refresh rate.
 */
using UnityEngine;

public class halfresolution : MonoBehaviour
{
	void Start()
	{
		Screen.SetResolution (Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, Screen.fullScreen, Screen.currentResolution.refreshRate);
	}
}
