/*
 * Asset holding the fast travel point list, created through the editor's asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldavik.SceneManagement
{
	[CreateAssetMenu(fileName = "New Fast Travel Database", menuName = "Example Studio/Fast Travel Database")]
	public class FastTravelDatabaseAsset : ScriptableObject
	{
		public List<FastTravelPoint> fastTravelPoints;
	}
}
