/*
 * Cloud save connection that raises Connected and Disconnected and hands out the save game manager
 * through SaveGameManager.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    public interface ICloudSaveService
    {
        event UnityAction Connected;
        event UnityAction Disconnected;

        ICloudSaveGameManager SaveGameManager { get; }
        GooglePlayTask Connect();
        void Disconnect();
    }
}
