/*
 * Drives the Master Audio sequencer commands of the dialogue system through a scene that holds a
 * Master Audio object with two playlists, two playlist controllers and one sound group. Each test
 * loads that scene, runs command strings through the shared Play helper, and then checks each
 * controller's playlist, song, volume, mute and pause state, or the playback of the group's
 * variation. The mixer starts muted, so any sound plays at volume zero until something unmutes it.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class DialogueTests : SceneTest
{
    PlaylistController m_music, m_ambience;
    SoundGroupVariation m_voice;
    Sequencer m_sequencer;

    // A Master Audio object with two playlists, a muted mixer and one sound group; two controllers
    // that start on the exploration playlist (the first one woken is the default); a sequencer.
    void LoadScene()
    {
        Host.Load(() =>
        {
            var ma = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            Host.Set(ma, "m_musicPlaylists", new List<Playlist>
            {
                new Playlist { playlistName = "Exploration", songs = { Host.NewAudioClip("e1", 60f), Host.NewAudioClip("e2", 60f) } },
                new Playlist { playlistName = "Combat", songs = { Host.NewAudioClip("c1", 60f), Host.NewAudioClip("c2", 60f) } },
            });
            Host.Set(ma, "m_mixerMuted", true);
            var group = new GameObject("Taunt");
            group.transform.SetParent(ma.transform);
            group.AddComponent<MasterAudioGroup>();
            var variation = new GameObject("Taunt1");
            variation.transform.SetParent(group.transform);
            m_voice = variation.AddComponent<SoundGroupVariation>();
            m_voice.VarAudio.clip = Host.NewAudioClip("taunt", 60f);
            m_music = Controller("music");
            m_ambience = Controller("ambience");
            m_sequencer = new GameObject("Sequencer").AddComponent<Sequencer>();
        });
        // One step lets the controllers wake and start their playlist before any command is sent.
        Host.Step();
    }

    /// <summary>
    /// Both controllers get the same start playlist, so both begin on Exploration's first song e1.
    /// Only the object name tells them apart for commands that name a controller.
    /// </summary>
    static PlaylistController Controller(string name)
    {
        var controller = new GameObject(name).AddComponent<PlaylistController>();
        Host.Set(controller, "m_startPlaylistName", "Exploration");
        return controller;
    }

    /// <summary>
    /// Gives the sequence half a second, then requires the sequencer to be idle with every command
    /// component gone from it. A command still running after that time fails the test here, not in
    /// the later assertions.
    /// </summary>
    void Play(string sequence)
    {
        m_sequencer.PlaySequence(sequence);
        Host.Run(0.5f);
        Assert.False(m_sequencer.IsPlaying);
        Assert.Empty(m_sequencer.GetComponents<SequencerCommand>());
    }

    [Fact]
    public void MusicCommandsActOnTheNamedControllerOnAllWithTheKeywordAndOnTheDefaultWithNoName()
    {
        LoadScene();
        // The fade targets volume 0.5 over 0.25 seconds, which fits inside Play's half second. The
        // master playlist volume becomes 0.8.
        Play("MAChangePlaylist(Combat, ambience); MAMutePlaylist(all); MAFadePlaylist(0.5, 0.25, all); MASetPlaylistVolume(0.8)");
        Assert.Equal("Exploration", m_music.PlaylistName);
        Assert.Equal("Combat", m_ambience.PlaylistName);
        Assert.True(m_music.IsMuted && m_ambience.IsMuted);
        Assert.Equal(0.5f, m_music.PlaylistVolume);
        Assert.Equal(0.5f, m_ambience.PlaylistVolume);
        Assert.Equal(0.8f, MasterAudio.PlaylistMasterVolume);

        // The unmute with no name reaches only the default music controller. Pausing all is
        // followed by a clip change and a next-clip, after which neither controller is expected to
        // stay paused.
        Play("MAUnmutePlaylist(); MAPausePlaylist(all); MAPlaylistClip(c2, ambience); MANextPlaylistClip()");
        Assert.False(m_music.IsMuted);
        Assert.True(m_ambience.IsMuted);
        Assert.Equal("e2", m_music.CurrentSong.name);
        Assert.Equal("c2", m_ambience.CurrentSong.name);
        Assert.False(m_music.IsPaused || m_ambience.IsPaused);
        // The music source's volume is the fade's 0.5 times the master 0.8 set earlier, which
        // gives 0.4.
        Assert.Equal(0.4f, m_music.GetComponent<AudioSource>().volume, 3);

        // The stop leaves the music controller idle, so changing it to Combat restarts it from the
        // first song, c1.
        Play("MAPausePlaylist(ambience); MAStopPlaylist(); MAChangePlaylist(Combat)");
        Assert.True(m_ambience.IsPaused);
        Assert.Equal("Combat", m_music.PlaylistName);
        Assert.Equal("c1", m_music.CurrentSong.name);
        Play("MAResumePlaylist(all)");
        Assert.True(m_ambience.IsPlaying && !m_ambience.IsPaused);
        Play("MAStopPlaylist(all)");
        Assert.False(m_music.IsPlaying || m_ambience.IsPlaying);
        Play("MARandomPlaylistClip(all)");
        Assert.True(m_music.IsPlaying && m_ambience.IsPlaying);
    }

    [Fact]
    public void MixerCommandsPauseStopAndBringBackTheSoundGroupsAndEverything()
    {
        LoadScene();
        // The mixer starts muted in LoadScene, so the taunt plays at volume 0.
        MasterAudio.PlaySound("Taunt");
        Assert.Equal(0f, m_voice.VarAudio.volume);
        // Pausing the mixer pauses the group's variation. The playlist pause and mute are there to
        // check that the later Everything commands undo them as well.
        Play("MAPauseMixer(); MAPausePlaylist(all); MAMutePlaylist(music)");
        Assert.True(m_voice.IsPaused);
        Assert.False(m_voice.VarAudio.isPlaying);

        Play("MAUnpauseEverything(); MAUnmuteEverything()");
        Assert.True(m_voice.VarAudio.isPlaying);
        Assert.False(m_music.IsPaused || m_ambience.IsPaused || m_music.IsMuted || MasterAudio.MixerMuted);
        Assert.Equal(1f, m_voice.VarAudio.volume);

        Play("MAPauseMixer(); MAUnpauseMixer()");
        Assert.True(m_voice.VarAudio.isPlaying);
        // Stopping the mixer ends the group's sound but leaves the playlists playing.
        Play("MAStopMixer()");
        Assert.False(m_voice.IsPlaying);
        Assert.True(m_music.IsPlaying);
    }

    [Fact]
    public void MissingParametersFallBackAndBlankOrUnknownCommandsChangeNothing()
    {
        LoadScene();
        // Cleared so that the count below covers only this sequence's messages.
        Host.Logs.Clear();
        // The fade with no arguments takes the default controller to volume 0 while ambience keeps
        // 1. The empty change and clip commands keep e1 playing. The logs are expected to hold
        // four entries, among them the unknown command and the unknown controller.
        Play("MAFadePlaylist(); MAChangePlaylist(); MAPlaylistClip(); MAShuffle(all); MARandomPlaylistClip(nobody)");
        Assert.Equal(0f, m_music.PlaylistVolume);
        Assert.Equal(1f, m_ambience.PlaylistVolume);
        Assert.Equal("e1", m_music.CurrentSong.name);
        Assert.Equal(4, Host.Logs.Count);
        Assert.Contains(Host.Logs, l => l.Contains("Can't find sequencer command MAShuffle"));
        Assert.Contains(Host.Logs, l => l.Contains("no playlist controller named 'nobody'"));
    }
}
