using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class halfscreen : MonoBehaviour 
{
	public bool HalfResolution;

	public void Init (bool searchForNonDepthmapAlphaObjects = false)
	{
		if (HalfResolution == true)
		{
			Screen.SetResolution (Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, Screen.fullScreen, Screen.currentResolution.refreshRate);
		}
	}
}
