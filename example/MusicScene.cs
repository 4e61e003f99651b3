// The start, music: the Dialogue System's Master Audio sequencer commands, run by a sequence, change the
// playlist controllers of the Master Audio replacement.
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public static class MusicScene
{
    public static void Run()
    {
        Console.WriteLine("== Music by sequence (Master Audio sequencer commands) ==");
        PlaylistController music = null;
        Sequencer sequencer = null;
        Host.Load(() =>
        {
            var ma = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            Host.Set(ma, "m_musicPlaylists", new List<Playlist>
            {
                new Playlist { playlistName = "Exploration", songs = { Host.NewAudioClip("Meadows", 90f), Host.NewAudioClip("Forest", 90f) } },
                new Playlist { playlistName = "Combat", songs = { Host.NewAudioClip("Clash", 60f), Host.NewAudioClip("Duel", 60f) } },
            });
            music = new GameObject("playlist_controller").AddComponent<PlaylistController>();
            Host.Set(music, "m_startPlaylistName", "Exploration");
            sequencer = new GameObject("Sequencer").AddComponent<Sequencer>();
        });
        Host.Step();
        Print(music);
        foreach (string sequence in new[] { "MAFadePlaylist(0.3, 1, all); MANextPlaylistClip()", "MAChangePlaylist(Combat, playlist_controller); MAFadePlaylist(1, 0.5)",
                                            "MAPlaylistClip(Duel); MAMutePlaylist(all)", "MAUnmuteEverything(); MAPausePlaylist()", "MAResumePlaylist(all); MAStopPlaylist()" })
        {
            Console.WriteLine($"[{Time.time:0.00}s] sequence: {sequence}");
            sequencer.PlaySequence(sequence);
            Host.Run(1.2f);
            Print(music);
        }
    }

    static void Print(PlaylistController c)
    {
        Console.WriteLine($"[{Time.time:0.00}s]   {c.name}: {c.PlaylistName} / {c.CurrentSong.name}, volume {c.PlaylistVolume:0.00}"
            + (c.IsMuted ? ", muted" : "") + (c.IsPaused ? ", paused" : "") + (c.IsPlaying ? "" : ", stopped"));
    }
}
