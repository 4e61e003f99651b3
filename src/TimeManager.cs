using UnityEngine;

/// <summary>
/// The game's clock over the engine's. Game time stops while the game is paused; unscaled time
/// (menus, intro, credits) goes on. Pause and UnPause come in pairs from the menus, so they count:
/// the game runs again once every pause is undone. The played-time counters start again from a
/// loaded save's value.
/// </summary>
public static class TimeManager
{
    static int s_pauseCount;
    static float s_pausedTotal;
    static float s_pausedSince;
    static float s_playedOffset;
    static float s_playedStart;
    static float s_unscaledPlayedStart;

    static TimeManager()
    {
        // A pause belongs to the menus of the scene that made it (the pause menu's and the game
        // over menu's ways to another scene don't undo it): they go with their scene, so a scene
        // that loads starts with the game running.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => { if (s_pauseCount > 0) { s_pauseCount = 1; UnPause(); } };
    }

    public static bool IsPaused { get { return s_pauseCount > 0; } }

    /// <summary>Game time in seconds, not counting the time spent paused.</summary>
    public static float time
    {
        get { return (IsPaused ? s_pausedSince : Time.time) - s_pausedTotal; }
    }

    public static float deltaTime { get { return IsPaused ? 0f : Time.deltaTime; } }

    public static float unscaledDeltaTime { get { return Time.unscaledDeltaTime; } }

    /// <summary>Game time played since the session began (or since the loaded save's played time).</summary>
    public static float timePlayed { get { return s_playedOffset + time - s_playedStart; } }

    public static float unscaledTimePlayed { get { return s_playedOffset + Time.unscaledTime - s_unscaledPlayedStart; } }

    public static void ResetTimePlayed(float value)
    {
        s_playedOffset = value;
        s_playedStart = time;
        s_unscaledPlayedStart = Time.unscaledTime;
    }

    public static void Pause()
    {
        if (s_pauseCount++ == 0) s_pausedSince = Time.time;
    }

    public static void UnPause()
    {
        if (s_pauseCount == 0) return;
        if (--s_pauseCount == 0) s_pausedTotal += Time.time - s_pausedSince;
    }
}
