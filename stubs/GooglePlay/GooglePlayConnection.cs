// Stand-in for the Android store and sign-in plugin (not rebuilt): the Google Play sign-in, with
// the members the game's CloudSaveService calls. Connecting always signs in (on the next frame),
// unless a test's own call to FailNextSignIn made the next one fail with its code; disconnecting
// signs out at once. Each change of state is raised through its events.
using System;
using UnityEngine;

public enum GPConnectionState
{
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}

public enum GP_ConnectionResultCode
{
    RESULT_SUCCESS,
    RESULT_SIGN_IN_FAILED
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code { get; private set; }

    internal GooglePlayConnectionResult(GP_ConnectionResultCode resultCode)
    {
        code = resultCode;
    }
}

public class GooglePlayConnection : MonoBehaviour
{
    public static event Action<GPConnectionState> ActionConnectionStateChanged;
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    private static GooglePlayConnection s_instance;
    private static GP_ConnectionResultCode? s_nextFailure;

    private GPConnectionState m_state = GPConnectionState.STATE_DISCONNECTED;

    public static GooglePlayConnection Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = GooglePlayPlugin.Create<GooglePlayConnection>();
            }
            return s_instance;
        }
    }

    public static GPConnectionState State
    {
        get { return s_instance == null ? GPConnectionState.STATE_DISCONNECTED : s_instance.m_state; }
    }

    /// <summary>The test's hook, not the plugin's API: the next sign-in fails with the code (as one the
    /// player turns down would).</summary>
    internal static void FailNextSignIn(GP_ConnectionResultCode code)
    {
        s_nextFailure = code;
    }

    public void Connect()
    {
        if (m_state != GPConnectionState.STATE_DISCONNECTED)
        {
            return;
        }
        SetState(GPConnectionState.STATE_CONNECTING);
        GooglePlayPlugin.Later(this, () =>
        {
            // A disconnect made meanwhile cancels the sign-in.
            if (m_state != GPConnectionState.STATE_CONNECTING)
            {
                return;
            }
            GP_ConnectionResultCode code = s_nextFailure ?? GP_ConnectionResultCode.RESULT_SUCCESS;
            s_nextFailure = null;
            SetState(code == GP_ConnectionResultCode.RESULT_SUCCESS ? GPConnectionState.STATE_CONNECTED : GPConnectionState.STATE_DISCONNECTED);
            if (ActionConnectionResultReceived != null)
            {
                ActionConnectionResultReceived(new GooglePlayConnectionResult(code));
            }
        });
    }

    public void Disconnect()
    {
        if (m_state != GPConnectionState.STATE_DISCONNECTED)
        {
            SetState(GPConnectionState.STATE_DISCONNECTED);
        }
    }

    private void SetState(GPConnectionState state)
    {
        m_state = state;
        if (ActionConnectionStateChanged != null)
        {
            ActionConnectionStateChanged(state);
        }
    }
}
