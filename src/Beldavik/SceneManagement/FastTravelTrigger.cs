using UnityEngine;

namespace Beldavik.SceneManagement
{
	/// <summary>
	/// Trigger that unlocks a Fast Travel Point given by an ID
	/// </summary>
	public class FastTravelTrigger : MonoBehaviour
	{
		#region FIELDS

		[SerializeField]
		private int m_fastTravelPointID;

		#endregion

		#region UNITY MESSAGES

		/// <summary>
		/// Needs a trigger collider. Re-entering is harmless because unlocking is idempotent, and
		/// nothing happens without a database instance.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if (other.tag == "Player")
			{
				// Unlock the Fast Travel Point
				FastTravelDatabase.UnlockFastTravelPoint(m_fastTravelPointID);
			}
		}

		#endregion
	}
}
