/*
 * An operation that reports whether it is running, can be ended with Finish, and raises Finished
 * with itself as the argument.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    public interface IAsyncTask
    {
        event UnityAction<IAsyncTask> Finished;
        bool IsRunning { get; }
        void Finish();
    }
}
