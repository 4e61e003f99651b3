/*
 * Tracks one scene load as three events raised in order (AboutToStart, Started, Finished). It also
 * works as a yield instruction that holds a coroutine until the load finishes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.SceneManagement
{
    public class SceneLoadingOperation : CustomYieldInstruction, ILoadingOperation
    {
        public event UnityAction<ILoadingOperation> AboutToStart;
        public event UnityAction<ILoadingOperation> Started;
        public event UnityAction<ILoadingOperation> Finished;

        public bool IsRunning { get; private set; }

        public bool Success { get; private set; }

        /// <summary>
        /// A coroutine yielding this object resumes once OnFinish clears IsRunning.
        /// </summary>
        public override bool keepWaiting
        {
            get { return IsRunning; }
        }

        public SceneLoadingOperation()
        {
            IsRunning = true;
            Success = false;
        }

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

        /// <summary>
        /// Only the first call takes effect, so Success is set and Finished raised at most once.
        /// </summary>
        public void OnFinish(bool success)
        {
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
    }
}
