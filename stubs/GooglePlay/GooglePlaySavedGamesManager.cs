// Stand-in for the Android store and sign-in plugin (not rebuilt): the player's saved games, with
// the members the game's CloudSaveGameManager and CloudStorage call. Snapshots are kept in a folder
// of this machine (GooglePlaySavedGames under Application.persistentDataPath), one folder each
// holding the data, the description with the time of the last change, and the cover as a PNG. They
// can be used only while signed in. Saving over a snapshot that changed since this manager last
// read or wrote it (another device wrote it) raises the conflict event; the resolved snapshot is
// the one saved. Every answer comes through the static events on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GooglePlayResult
{
    public bool IsSucceeded { get; private set; }

    internal GooglePlayResult(bool succeeded)
    {
        IsSucceeded = succeeded;
    }
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
    public GP_Snapshot Snapshot { get; private set; }

    internal GP_SpanshotLoadResult(GP_Snapshot snapshot) : base(snapshot != null)
    {
        Snapshot = snapshot;
    }
}

public class GP_DeleteSnapshotResult : GooglePlayResult
{
    internal GP_DeleteSnapshotResult(bool succeeded) : base(succeeded)
    {
    }
}

public class GP_SnapshotMeta
{
    public string Title { get; internal set; }
    public string Description { get; internal set; }
    /// <summary>A file:// address of the cover image; empty when the snapshot has none.</summary>
    public string CoverImageUrl { get; internal set; }
    /// <summary>Milliseconds since 1970 (UTC) at the last change.</summary>
    public long LastModifiedTimestamp { get; internal set; }
}

public class GP_Snapshot
{
    public byte[] bytes;
    public GP_SnapshotMeta meta;

    internal byte[] m_cover;
}

public class GP_SnapshotConflict
{
    private readonly GooglePlaySavedGamesManager m_manager;
    private bool m_resolved;

    /// <summary>The snapshot this device is saving.</summary>
    public GP_Snapshot Snapshot { get; private set; }

    /// <summary>The snapshot another device saved under the same name.</summary>
    public GP_Snapshot ConflictingSnapshot { get; private set; }

    internal GP_SnapshotConflict(GooglePlaySavedGamesManager manager, GP_Snapshot snapshot, GP_Snapshot conflictingSnapshot)
    {
        m_manager = manager;
        Snapshot = snapshot;
        ConflictingSnapshot = conflictingSnapshot;
    }

    /// <summary>Saves the chosen snapshot under the name and finishes the save that met the conflict.</summary>
    public void Resolve(GP_Snapshot snapshot)
    {
        if (!m_resolved)
        {
            m_resolved = true;
            m_manager.Save(Snapshot.meta.Title, snapshot);
        }
    }
}

public class GooglePlaySavedGamesManager : MonoBehaviour
{
    public static event Action<GP_SnapshotConflict> ActionConflict;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;
    public static event Action<GP_DeleteSnapshotResult> ActionGameSaveRemoved;
    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;

    private const string DataFile = "data";
    private const string MetaFile = "meta.txt";
    private const string CoverFile = "cover.png";

    private static GooglePlaySavedGamesManager s_instance;

    private readonly List<GP_SnapshotMeta> m_availableGameSaves = new List<GP_SnapshotMeta>();
    // The time of each snapshot's last change as this manager last read or wrote it.
    private readonly Dictionary<string, long> m_seen = new Dictionary<string, long>();

    public static GooglePlaySavedGamesManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = GooglePlayPlugin.Create<GooglePlaySavedGamesManager>();
            }
            return s_instance;
        }
    }

    /// <summary>The snapshots found by the last LoadAvailableSavedGames.</summary>
    public List<GP_SnapshotMeta> AvailableGameSaves
    {
        get { return m_availableGameSaves; }
    }

    private static string Folder
    {
        get { return Path.Combine(Application.persistentDataPath, "GooglePlaySavedGames"); }
    }

    private static bool IsSignedIn
    {
        get { return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED; }
    }

    public void CreateNewSnapshot(string name, string description, Texture2D coverImage, byte[] data, long playedTime)
    {
        // The data and the cover are taken now; the caller may reuse them.
        GP_Snapshot snapshot = new GP_Snapshot();
        snapshot.bytes = data == null ? new byte[0] : (byte[])data.Clone();
        snapshot.meta = new GP_SnapshotMeta { Title = name, Description = description, CoverImageUrl = "", LastModifiedTimestamp = Now() };
        snapshot.m_cover = coverImage == null ? null : coverImage.EncodeToPNG();

        GooglePlayPlugin.Later(this, () =>
        {
            if (!IsSignedIn)
            {
                Raise(ActionGameSaveResult, new GP_SpanshotLoadResult(null));
                return;
            }
            GP_Snapshot stored = Read(name);
            long seen;
            if (stored != null && ActionConflict != null && m_seen.TryGetValue(name, out seen) && stored.meta.LastModifiedTimestamp > seen)
            {
                ActionConflict(new GP_SnapshotConflict(this, snapshot, stored));
            }
            else
            {
                Save(name, snapshot);
            }
        });
    }

    public void LoadSpanshotByName(string name)
    {
        GooglePlayPlugin.Later(this, () =>
        {
            GP_Snapshot snapshot = IsSignedIn ? Read(name) : null;
            if (snapshot != null)
            {
                m_seen[name] = snapshot.meta.LastModifiedTimestamp;
            }
            Raise(ActionGameSaveLoaded, new GP_SpanshotLoadResult(snapshot));
        });
    }

    public void DeleteSpanshotByName(string name)
    {
        GooglePlayPlugin.Later(this, () =>
        {
            string folder = Path.Combine(Folder, name);
            bool deleted = IsSignedIn && Directory.Exists(folder);
            if (deleted)
            {
                Directory.Delete(folder, true);
                m_seen.Remove(name);
            }
            Raise(ActionGameSaveRemoved, new GP_DeleteSnapshotResult(deleted));
        });
    }

    public void LoadAvailableSavedGames()
    {
        GooglePlayPlugin.Later(this, () =>
        {
            if (IsSignedIn)
            {
                m_availableGameSaves.Clear();
                if (Directory.Exists(Folder))
                {
                    string[] folders = Directory.GetDirectories(Folder);
                    Array.Sort(folders, StringComparer.Ordinal);
                    foreach (string folder in folders)
                    {
                        GP_Snapshot snapshot = Read(Path.GetFileName(folder));
                        if (snapshot != null)
                        {
                            m_availableGameSaves.Add(snapshot.meta);
                            m_seen[snapshot.meta.Title] = snapshot.meta.LastModifiedTimestamp;
                        }
                    }
                }
            }
            Raise(ActionAvailableGameSavesLoaded, new GooglePlayResult(IsSignedIn));
        });
    }

    /// <summary>Writes the snapshot under the name, as changed now, and raises the save's result.</summary>
    internal void Save(string name, GP_Snapshot snapshot)
    {
        string folder = Path.Combine(Folder, name);
        GP_Snapshot stored = Read(name);
        long time = Now();
        if (stored != null && stored.meta.LastModifiedTimestamp >= time)
        {
            time = stored.meta.LastModifiedTimestamp + 1;
        }

        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, DataFile), snapshot.bytes ?? new byte[0]);
        File.WriteAllText(Path.Combine(folder, MetaFile), time + "\n" + snapshot.meta.Description);
        if (snapshot.m_cover != null)
        {
            File.WriteAllBytes(Path.Combine(folder, CoverFile), snapshot.m_cover);
        }
        m_seen[name] = time;
        Raise(ActionGameSaveResult, new GP_SpanshotLoadResult(Read(name)));
    }

    private static GP_Snapshot Read(string name)
    {
        string folder = Path.Combine(Folder, name);
        string metaPath = Path.Combine(folder, MetaFile);
        string dataPath = Path.Combine(folder, DataFile);
        if (!File.Exists(metaPath) || !File.Exists(dataPath))
        {
            return null;
        }

        string meta = File.ReadAllText(metaPath);
        int lineEnd = meta.IndexOf('\n');
        string coverPath = Path.Combine(folder, CoverFile);
        GP_Snapshot snapshot = new GP_Snapshot();
        snapshot.bytes = File.ReadAllBytes(dataPath);
        snapshot.m_cover = File.Exists(coverPath) ? File.ReadAllBytes(coverPath) : null;
        snapshot.meta = new GP_SnapshotMeta
        {
            Title = name,
            Description = meta.Substring(lineEnd + 1),
            CoverImageUrl = snapshot.m_cover == null ? "" : new Uri(Path.GetFullPath(coverPath)).AbsoluteUri,
            LastModifiedTimestamp = long.Parse(meta.Substring(0, lineEnd))
        };
        return snapshot;
    }

    private static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    private static void Raise<T>(Action<T> action, T result)
    {
        if (action != null)
        {
            action(result);
        }
    }
}
