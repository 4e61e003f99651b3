/*
 * Tracks one save-game load as an object a coroutine can yield on: Unity keeps the coroutine
 * waiting while IsRunning is true. A caller reports progress through OnAboutToStart, OnStart and
 * OnFinish, and each one raises the matching event to any subscribers.
 */
using UnityEngine;
using UnityEngine.Events;
using Beldavik.Saving;

namespace Beldavik.SceneManagement
{
	public class SaveGameLoadingOperation : CustomYieldInstruction, ILoadingOperation
	{
		#region LOADING OPERATION INTERFACE

		public event UnityAction<ILoadingOperation> AboutToStart;
		public event UnityAction<ILoadingOperation> Started;
		public event UnityAction<ILoadingOperation> Finished;

		#endregion

		#region PROPERTIES - AUTO

		public SaveGame SaveGame { get; private set; }

		#endregion

		#region PROPERTIES - LOADING OPERATION INTERFACE

		public bool IsRunning { get; private set; }
		public bool Success { get; private set; }

		#endregion

		#region PROPERTIES - CUSTOM YIELD INSTRUCTION INTERFACE

		public override bool keepWaiting
		{
			get { return IsRunning; }
		}

		#endregion

		#region CONSTRUCTOR

		public SaveGameLoadingOperation(SaveGame saveGame)
		{
			// Starts as running, so a coroutine yielding this waits until OnFinish is called.
			IsRunning = true;
			Success = false;

			SaveGame = saveGame;
		}

		#endregion

		#region LOADING OPERATION CONTROLS

		public void OnAboutToStart()
		{
			if (AboutToStart != null)
			{
				AboutToStart(this);
			}
		}

		public void OnStart()
		{
			if (Started != null)
			{
				Started(this);
			}
		}

		public void OnFinish(bool success)
		{
			// This guard means the operation finishes only once: a second OnFinish call leaves
			// Success unchanged and does not raise Finished again.
			if (IsRunning)
			{
				IsRunning = false;
				Success = success;

				if (Finished != null)
				{
					Finished(this);
				}
			}
		}

		#endregion
	}
}
