using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    /// <summary>
    /// Yieldable from a coroutine: keepWaiting holds the caller until Finish runs.
    /// </summary>
    public class AsyncTask : CustomYieldInstruction, IAsyncTask
    {
        public event UnityAction<IAsyncTask> Finished;

        public bool IsRunning { get; protected set; }

        public override bool keepWaiting
        {
            get { return IsRunning; }
        }

        public AsyncTask()
        {
            IsRunning = true;
        }

        public void Finish()
        {
            IsRunning = false;

            if (Finished != null)
            {
                Finished(this);
            }
        }
    }

    /// <summary>
    /// A task that completes with a value.
    /// </summary>
    public class AsyncTask<T> : AsyncTask
    {
        public T Value { get; private set; }

        public void Finish(T value)
        {
            Value = value;
            Finish();
        }
    }
}
