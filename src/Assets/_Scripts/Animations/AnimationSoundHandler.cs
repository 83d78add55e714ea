/*
 * Plays sound groups, chosen by index from a list preloaded on Awake, when animation events call
 * its private methods. PlaySoundOnce and StopSound share loopsCurrentlyPlaying, so a group starts
 * once until it is stopped. A stop only reaches the audio service for a group this component
 * recorded as started. Out-of-range indices are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationSoundHandler : MonoBehaviour
{
    public List<string> soundGroupNames = new List<string>();
    private List<string> loopsCurrentlyPlaying = new List<string>();
    /// <summary>
    /// Found on first use and cached; while no parent has a VisualAvatar it stays null, and the
    /// lookup repeats on each call.
    /// </summary>
    private VisualAvatar avatar;
    public float volume = 1f;

    private void Awake()
    {
        AudioService.Instance.SFX.AddListToSoundEffectsPool(this.soundGroupNames, Requests.RequestType.SoundEffectBundleDefault);
    }

    private void PlaySound(int soundGroupIndex)
    {
        if (soundGroupIndex < 0 || soundGroupIndex >= this.soundGroupNames.Count)
            return;
        AudioService.Instance.SFX.PlaySound(this.soundGroupNames[soundGroupIndex], this.transform, this.volume);
    }

    private void PlaySoundIfParentAvatarRunning(int soundGroupIndex)
    {
        if (this.avatar == null)
            this.avatar = this.GetComponentInParent<VisualAvatar>();
        if (!(this.avatar != null) || !this.avatar.IsRunning)
            return;
        this.PlaySound(soundGroupIndex);
    }

    /// <summary>
    /// Takes any group name rather than an index, including names not in soundGroupNames.
    /// </summary>
    private void TryPlaySound(string soundGroupName)
    {
        AudioService.Instance.SFX.RequestAndPlaySound(soundGroupName, this.transform);
    }

    private void PlaySoundOnce(int soundGroupIndex)
    {
        if (soundGroupIndex < 0 || soundGroupIndex >= this.soundGroupNames.Count)
            return;
        string soundGroupName = this.soundGroupNames[soundGroupIndex];
        if (this.loopsCurrentlyPlaying.Contains(soundGroupName))
            return;
        this.PlaySound(soundGroupIndex);
        this.loopsCurrentlyPlaying.Add(soundGroupName);
    }

    private void StopSound(int soundGroupIndex)
    {
        if (soundGroupIndex < 0 || soundGroupIndex >= this.soundGroupNames.Count)
            return;
        string soundGroupName = this.soundGroupNames[soundGroupIndex];
        if (!this.loopsCurrentlyPlaying.Contains(soundGroupName))
            return;
        AudioService.Instance.SFX.StopSoundOnTransform(soundGroupName, this.transform);
        this.loopsCurrentlyPlaying.Remove(soundGroupName);
    }

    /// <summary>
    /// Returns the field itself, so callers share and can modify this component's list.
    /// </summary>
    public List<string> GetSoundGroupNames()
    {
        return this.soundGroupNames;
    }
}
