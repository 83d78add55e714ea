/*
 * Chooses and plays music from a set of active playlists. Playlists are sorted by Priority and
 * then TimeTriggered, both descending, and the first one is the current playlist. Every track
 * change runs through ChangeMusicTrackCoroutine. It reuses or creates a MusicPlayer child, waits
 * for loading and optionally for scene transitions, starts the player, and fades out any others
 * that are playing. When a player's track-end wait expires, the next track follows, after
 * GetWaitTime's delay when maxTimeBetweenTracks is positive. Players leave the list through
 * ReadyToBeDestroyed, and filter states are remembered so that new players receive them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;


public class MusicManager : MonoBehaviour
{
    public enum MusicFilterType
    {
        HighPass, LowPass, DreamweaverReverb
    }

    /// <summary>
    /// Returns null when no playlist is active.
    /// </summary>
    public MusicPlaylist currentPlaylist { get { return (activePlaylists.Count > 0) ? activePlaylists[0] : null; } }

    /// <summary>
    /// While this field is set, adding playlists never switches tracks. TrackResumed clears it only
    /// once the paused playlist has no next track.
    /// </summary>
    private MusicPlaylist pausedPlaylist;

    private List<MusicPlaylist> activePlaylists = new List<MusicPlaylist>();
    private List<MusicPlayer> activeMusicPlayers = new List<MusicPlayer>();

    private MusicPlaylist.MusicTrack trackToPlay;

    private MusicPlayer currentMusicPlayer;

    private const float DuckRampTime = 0.15f;
    private const float DuckRatio = 0.25f;

    public void AddToActivePlaylists(MusicPlaylist playlist)
    {
        if (!activePlaylists.Contains(playlist))
        {
            MusicPlaylist prevPlaylist = currentPlaylist;

            activePlaylists.Add(playlist);
            // Example: A (priority 2, triggered at 5), B (priority 2, triggered at 8) and C
            // (priority 1) sort as B, A, C, so B becomes current.
            activePlaylists = activePlaylists.OrderByDescending(p => p.Priority)
                                .ThenByDescending(p => p.TimeTriggered)
                                .ToList();

            // Music changes only when the head of the list changed. Adding a lower-priority
            // playlist just queues it.
            if (currentPlaylist != prevPlaylist && pausedPlaylist == null)
            {
                if (currentPlaylist.pausePreviousPlaylist)
                    pausedPlaylist = prevPlaylist;
                PlayNextTrack(currentPlaylist);
            }
        }
    }

    public void RemoveFromActivePlaylists(MusicPlaylist playlist)
    {
        // If removing the current playing music playlist, play the next track!
        if (currentPlaylist == playlist)
        {
            // After the current playlist is removed, the next-highest playlist starts from a reset
            // position. Removing any other playlist leaves the music as it is.
            activePlaylists.Remove(playlist);
            if (currentPlaylist != null)
                PlayNextTrack(currentPlaylist, true);
        }
        else
        {
            activePlaylists.Remove(playlist);
        }
    }

    private bool PlayNextTrack(MusicPlaylist playlist, bool reset = false)
    {
        // GetNextTrack writes into the shared trackToPlay field, and the coroutine receives the
        // value it holds at this call.
        if (playlist != null && playlist.GetNextTrack(out trackToPlay, reset))
        {
            StartCoroutine(ChangeMusicTrackCoroutine(trackToPlay, playlist.waitForTransitionToComplete));
            return true;
        }

        return false;
    }

    void TrackResumed()
    {
        // The paused playlist is tried first. When it has no next track, it is dropped and the
        // current playlist continues.
        if (pausedPlaylist != null && !PlayNextTrack(pausedPlaylist))
        {
            pausedPlaylist = null;

            if (currentPlaylist != null)
                PlayNextTrack(currentPlaylist);
        }
    }

    IEnumerator PlayNextTrackCoroutine()
    {

        if (currentPlaylist != null)
        {
            // The playlist is captured before the wait. If the head changes meanwhile, this
            // delayed call plays nothing and does not override that change.
            MusicPlaylist cPlaylist = currentPlaylist;

            if (currentPlaylist.maxTimeBetweenTracks > 0)
            {
                float waitTime = currentPlaylist.GetWaitTime();

                yield return new WaitForSeconds(waitTime);
            }
            // A playlist with no further track is removed, which hands playback to the next
            // playlist.
            if (currentPlaylist == cPlaylist && !PlayNextTrack(currentPlaylist))
            {
                RemoveFromActivePlaylists(currentPlaylist);
            }
        }
    }

    /// <summary>
    /// A track counts only when both its id matches and its player is in the Playing state.
    /// </summary>
    public bool IsTrackPlaying(string trackID)
    {
        foreach (MusicPlayer mPlayer in activeMusicPlayers)
        {
            if (mPlayer.Track.id == trackID && mPlayer.State == MusicPlayer.PlayState.Playing)
                return true;
        }

        return false;
    }

    IEnumerator ChangeMusicTrackCoroutine(MusicPlaylist.MusicTrack track, bool waitForTransitionToComplete = true)
    {
        MusicPlayer mPlayer = null;
        // Players are matched by id. A loading or loaded player is reused. An already playing one
        // only receives the new track data and becomes current, so it keeps playing without a
        // restart.
        foreach (MusicPlayer mP in activeMusicPlayers)
        {
            if (mP.Track.id == track.id)
            {
                if (mP.State == MusicPlayer.PlayState.Loading || mP.State == MusicPlayer.PlayState.Loaded)
                {
                    mPlayer = mP;
                    mP.Track = track;
                    break;
                }
                else if (mP.State == MusicPlayer.PlayState.Playing)
                {
                    mP.Track = track;
                    currentMusicPlayer = mP;
                    yield break;
                }
            }
        }

        if (mPlayer == null)
        {
            //Track has not vet been created
            mPlayer = CreateAndLoadMusicPlayer(track);
        }

        // Setting currentMusicPlayer before waiting lets a later change replace it; the check
        // further down then stops this player instead of playing it.
        currentMusicPlayer = mPlayer;

        while (mPlayer.State == MusicPlayer.PlayState.Loading)
        {
            yield return null;
        }

        // On a failed load, the first player still playing becomes current again, so ducking and
        // track-end handling target audible music.
        if (mPlayer.State == MusicPlayer.PlayState.LoadingFailed)
        {
            AudioService.Instance.DebugAudioError(track.id + " - Music player failed to load! Breaking out of music track change routine.");
            mPlayer.Stop();

            foreach (MusicPlayer mP in activeMusicPlayers)
            {
                if (mP.State == MusicPlayer.PlayState.Playing)
                {
                    currentMusicPlayer = mP;
                    yield break;
                }
            }

            yield break;
        }

        if (waitForTransitionToComplete)
        {
            while (Transition.TransitionManager.IsTransitioning)
            {
                yield return null;
            }
        }

        if (mPlayer.State == MusicPlayer.PlayState.Loaded)
        {
            // If another change took over while this player loaded, the player is stopped rather
            // than played.
            if (currentMusicPlayer == mPlayer)
            {
                mPlayer.Play();

                // A wait time of zero or less schedules no automatic next track.
                if (mPlayer.WaitTimeForTrackEnd > 0)
                {
                    StartCoroutine(WaitForMusicPlayerTrackEnd(mPlayer));
                }

                foreach (MusicPlayer mP in activeMusicPlayers)
                {
                    if (mP != mPlayer && mP.State == MusicPlayer.PlayState.Playing)
                    {
                        // Other playing players fade out using the new track's
                        // fadeOutPreviousTime.
                        mP.Stop(mPlayer.Track.fadeOutPreviousTime);
                    }
                }
            }
            else
            {
                mPlayer.Stop();
            }
        }
    }

    MusicPlayer CreateAndLoadMusicPlayer(MusicPlaylist.MusicTrack track)
    {
        // Create music player
        GameObject mPlayerChild = new GameObject("MusicPlayer_" + track.id);
        gameObject.AddChild(mPlayerChild);


        MusicPlayer mPlayer = mPlayerChild.AddComponent<MusicPlayer>();
        mPlayer.Initialise(track);
        activeMusicPlayers.Add(mPlayer);
        // When a player raises ReadyToBeDestroyed, DeactivateMusicPlayer removes it from the list
        // and destroys its object.
        mPlayer.ReadyToBeDestroyed += DeactivateMusicPlayer;

        // Filters are applied before Load so that a new player matches the current filter state.
        ApplyCurrentFiltersToPlayer(mPlayer);

        mPlayer.Load();

        return mPlayer;
    }

    public void PreloadMusicPlayer(MusicPlaylist.MusicTrack track)
    {
        foreach (MusicPlayer mP in activeMusicPlayers)
        {
            // Unlike the id comparisons elsewhere, this check compares whole tracks with Equals.
            if (mP.Track.Equals(track))
            {
                if (mP.State == MusicPlayer.PlayState.Loading || mP.State == MusicPlayer.PlayState.Loaded)
                    return;
            }
        }

        CreateAndLoadMusicPlayer(track);
    }

    void CleanUpPreLoadedMusicPlayers()
    {
        foreach (MusicPlayer mP in activeMusicPlayers)
        {
            // Nothing is stopped while no player is current. Otherwise, every loading or loaded
            // player other than the current one is stopped.
            if (currentMusicPlayer != null && currentMusicPlayer != mP)
            {
                // Reset music player
                if (mP.State == MusicPlayer.PlayState.Loading || mP.State == MusicPlayer.PlayState.Loaded)
                    mP.Stop();
            }
        }
    }

    /// <summary>
    /// Unity calls this after each scene load.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        CleanUpPreLoadedMusicPlayers();
    }

    IEnumerator WaitForMusicPlayerTrackEnd(MusicPlayer mPlayer)
    {
        yield return new WaitForSeconds(mPlayer.WaitTimeForTrackEnd);

        // A player that is no longer current is ignored, since a newer track change now owns
        // playback.
        if (currentMusicPlayer != null && currentMusicPlayer == mPlayer)
        {
            // Only a non-negative trackEndAdjustment stops the player here; with a negative value,
            // the player is left running.
            if (mPlayer.Track.trackEndAdjustment >= 0f)
                mPlayer.Stop();

            StartCoroutine(PlayNextTrackCoroutine());
        }
    }

    public void DeactivateMusicPlayer(MusicPlayer mPlayer)
    {
        activeMusicPlayers.Remove(mPlayer);
        mPlayer.ReadyToBeDestroyed -= DeactivateMusicPlayer;
        Destroy(mPlayer.gameObject);
    }

    public void DuckRoomMusic(float time)
    {
        StartCoroutine(DuckRoomMusicCoroutine(time));
    }

    IEnumerator DuckRoomMusicCoroutine(float time)
    {
        // The duration must exceed two ramps of 0.15 seconds. For example, time 2 fades to 25% of
        // the track volume over 0.15 seconds, holds for 1.85 seconds, then fades back over 0.15
        // seconds.
        float tRampTime = 0.3f;

        if (time <= tRampTime)
            yield break;

        MusicPlayer mPlayer = currentMusicPlayer;

        if (mPlayer != null && mPlayer.State == MusicPlayer.PlayState.Playing)
        {
            mPlayer.SetFade(mPlayer.Track.volume * DuckRatio, DuckRampTime);

            yield return new WaitForSeconds(time - DuckRampTime);

            // Volume is restored only if the same player is still current and playing.
            if (mPlayer != null && currentMusicPlayer == mPlayer && mPlayer.State == MusicPlayer.PlayState.Playing)
                mPlayer.SetFade(mPlayer.Track.volume, DuckRampTime);
        }
    }

    /// <summary>
    /// These flags let players created later start with the same filters.
    /// </summary>
    private bool highPassFilterEnabled = false;
    private bool lowPassFilterEnabled = false;
    private bool reverbFilterEnabled = false;
    public void ToggleMusicFilter(bool enable = true, MusicFilterType filterType = MusicFilterType.HighPass)
    {
        if (filterType == MusicFilterType.HighPass)
            highPassFilterEnabled = enable;
        else if (filterType == MusicFilterType.LowPass)
            lowPassFilterEnabled = enable;
        else if (filterType == MusicFilterType.DreamweaverReverb)
            reverbFilterEnabled = enable;

        // The change also applies immediately to every existing player.
        foreach (MusicPlayer mP in activeMusicPlayers)
        {
            mP.ToggleFilter(enable, filterType);
        }
    }

    void ApplyCurrentFiltersToPlayer(MusicPlayer mPlayer)
    {
        if (highPassFilterEnabled)
            mPlayer.ToggleFilter(enable: true, filterType: MusicFilterType.HighPass);
        if (lowPassFilterEnabled)
            mPlayer.ToggleFilter(enable: true, filterType: MusicFilterType.LowPass);
        if (reverbFilterEnabled)
            mPlayer.ToggleFilter(true, MusicFilterType.DreamweaverReverb);
    }
}
