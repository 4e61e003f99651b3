using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.SceneManagement
{
    /// <summary>
    /// Represents a loading operation which consists of multiple loading tasks (asynchronous unity operations like loading / instantiating / unloading assets). 
    /// </summary>
    public interface ILoadingOperation
    {
        /// <summary>
        /// Each event passes the operation itself, so one handler can serve several operations and
        /// read Success from it.
        /// </summary>
        event UnityAction<ILoadingOperation> AboutToStart, Started, Finished;

        bool IsRunning { get; }
        bool Success { get; }
    }
}
