/*
 * Logs InputManager.frame at Update, LateUpdate, end of frame and on Click, so the console shows
 * the order these run in within each frame.
 */
using UnityEngine;
using System.Collections;
using TeamUtility.IO;

namespace Beldavik.Tests {
	public class UpdateOrderTest : MonoBehaviour {

		// Use this for initialization
		void Start () {
			StartCoroutine( EndOfFrame() );
		}
		
		/// <summary>
		/// Loops for as long as the coroutine runs, logging once after each frame is rendered.
		/// </summary>
		IEnumerator EndOfFrame() {
			while(true) {
				yield return new WaitForEndOfFrame();
				Debug.LogFormat( "{0}_EndOfFrame", InputManager.frame );
			}
		}
		
		// Update is called once per frame
		void Update () {
			Debug.LogFormat( "{0}_Update", InputManager.frame );
		}
		
		void LateUpdate() {
			Debug.LogFormat( "{0}_LateUpdate", InputManager.frame );
		}
		
		public void Click() {
			Debug.LogFormat( "{0}_CLICK", InputManager.frame);
		}
	}
}
