/*
 * Save list entry that records, each time its save game is set, whether that save is a
 * CloudSaveGame, so the sync menu can tell cloud rows from local ones.
 */
using UnityEngine;
using Beldavik.Saving;

namespace Beldavik.UI
{
    public class UISyncSaveGameEntry : UISaveGameEntry
	{
#region Properties

		public bool IsCloudSave
		{
			get;
			private set;
		}

#endregion

		public override void SetSaveGame(ISaveGame saveGame)
		{
			base.SetSaveGame(saveGame);

			if (saveGame != null)
			{
				IsCloudSave = (saveGame is CloudSaveGame);
			}
			else
			{
				IsCloudSave = false;
			}
		}
    }
}
