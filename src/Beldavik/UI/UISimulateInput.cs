using UnityEngine;

namespace Beldavik.UI
{
	/// <summary>
	/// Attach to a GameObject that holds a UI component to be used to simulate MobileInput. The object's button name
	/// should be in the format: "Fire_Button_Pad", etc.
	/// 
	/// To call the Simulate method from a UI button, simply reference this object and specify the method with the
	/// button name as the parameter.
	/// </summary>
	public class UISimulateInput : MonoBehaviour
	{
		/// <summary>
		/// buttonName is passed on unchanged to MobileInputAdapter.
		/// </summary>
		public void Simulate(string buttonName)
		{
			MobileInputAdapter.SimulateInput(buttonName);
		}
	}
}
