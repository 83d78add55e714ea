/*
 * Tests music and sound effects. Music areas are built in code, each with one looping track and a
 * condition component. A higher-priority area fades in over the room's music, the room's player is
 * removed once it has faded out, and disabling the battle area hands back to the room's playlist.
 * The second test loads the login scene's audio object, enters a room and checks that a footstep
 * event and a requested effect each play once in their groups.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class J50_AudioTests : EngineTest
{
    // A scene's music area: a playlist of one looping track, played while its condition holds.
    static GameObject MusicArea<T>(string trackId, int priority) where T : MusicCondition
    {
        var area = new GameObject(trackId + "Area");
        // The area is built inactive so that the playlist and the condition are both set before
        // they are enabled together.
        area.SetActive(false);
        var playlist = area.AddComponent<MusicPlaylist>();
        playlist.waitForTransitionToComplete = false;
        playlist.tracks = new[]
        {
            new MusicPlaylist.MusicTrack { id = trackId, volume = 0.8f, loop = true, fadeInTime = 1f, fadeOutPreviousTime = 1f }
        };
        area.AddComponent<T>().priority = priority;
        area.SetActive(true);
        return area;
    }

    static AudioSource Track(string trackId)
    {
        // Each playing track has a player object named after its id; null means the track is not
        // playing or has been removed.
        GameObject player = GameObject.Find("MusicPlayer_" + trackId);
        return player != null ? player.GetComponent<AudioSource>() : null;
    }

    [Fact]
    public void J50_Battle_music_fades_in_over_the_room_music_and_hands_back_when_it_ends()
    {
        MusicArea<MusicConditionAlwaysActive>("MUS_Harbour", 0);
        GameBoot.RunUntil(() => Track("MUS_Harbour") != null && Track("MUS_Harbour").volume >= 0.8f, 3f);
        Assert.True(Track("MUS_Harbour").isPlaying);

        GameObject battle = MusicArea<MusicConditionOnEnable>("MUS_Battle", 5);
        GameBoot.RunUntil(() => Track("MUS_Battle") != null && Track("MUS_Battle").isPlaying, 1f);
        EngineStandIn.Run(0.5f);
        // Half a second into the one-second fades, both tracks sit between silent and full volume.
        Assert.InRange(Track("MUS_Battle").volume, 0.1f, 0.7f);
        Assert.InRange(Track("MUS_Harbour").volume, 0.1f, 0.7f);
        GameBoot.RunUntil(() => Track("MUS_Harbour") == null, 3f);
        // Compares to three decimal places against the track's full volume of 0.8.
        Assert.Equal(0.8f, Track("MUS_Battle").volume, 3);
        Assert.Same(battle.GetComponent<MusicPlaylist>(), AudioService.Instance.Music.currentPlaylist);

        battle.SetActive(false);
        // Disabling the battle area should remove its player and bring the room track back to full
        // volume within three seconds.
        GameBoot.RunUntil(() => Track("MUS_Battle") == null && Track("MUS_Harbour") != null && Track("MUS_Harbour").volume >= 0.8f, 3f);
        Assert.Equal("MUS_HarbourArea", AudioService.Instance.Music.currentPlaylist.name);
    }

    [Fact]
    public void J50_Sound_effects_and_the_rooms_footsteps_play_through_MasterAudio()
    {
        Object.Instantiate(Resources.Load("Prefabs/Login/MasterAudio")); // the login scene's object, as the host creates it
        RoomHost.EnterDefaultRoom();
        var groups = MasterAudio.Instance.Groups;
        const string footstep = "SND_General_Player_Footsteps_Gravel_Left", cloud = "SND_General_BattleCloud";
        // The groups fill after the room loads, so the test waits until the footstep group exists.
        GameBoot.RunUntil(() => groups.ContainsKey(footstep), 5f);

        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        player.avatar.footStepHandler.PlayFootStepSound(1); // the walk animation's footstep event
        AudioService.Instance.SFX.RequestAndPlaySound(cloud, player.transform);
        GameBoot.RunUntil(() => groups.ContainsKey(cloud) && groups[cloud].PlayCount == 1, 5f);
        // The footstep group counts exactly one play from the single footstep event.
        Assert.Equal(1, groups[footstep].PlayCount);
    }
}
