/*
 * Lazily created singleton that owns the audio managers. The first read of Instance builds a
 * "_Audio" GameObject that persists across scene loads and adds this component to it. Initialise
 * then creates four child objects, each holding one manager, and stores them in the public fields.
 * IsCreated lets callers check for the service without creating it. The class also builds bundle
 * keys and offers editor-only debug logging controlled by toggleable flags.
 */
using System.Diagnostics;
using Logging;
using Bundles;
using Requests;
using UnityEngine;

public class AudioService : MonoBehaviour
{

    /// <summary>
    /// DebugAudio handles only these two levels.
    /// </summary>
    public enum DebugType { Success = 2, Deep = 3 };

    protected static AudioService instance;

    public MusicManager Music;
    public SoundEffectsManager SFX;
    public UIAudioManager UI;
    public AudioListenerEffectsManager ListenerEffects;

    public static AudioService Instance
    {
        get
        {
            // Unity's bool conversion treats a destroyed instance as false, so a destroyed service
            // is replaced by a new one here.
            if (instance)
                return instance;

            GameObject audioGO = new GameObject("_Audio");
            instance = audioGO.AddComponent<AudioService>();
            DontDestroyOnLoad(audioGO);
            instance.Initialise();
            return instance;
        }
    }

    public static bool IsCreated
    {
        // Unity's overloaded comparison makes a destroyed instance equal null, and reading this
        // property never creates the service.
        get { return instance != null; }
    }


    bool debug_errors_formatted = false;
    bool debug_success = false;
    bool debug_deep = false;

    void Initialise()
    {
        // Create musicChild
        GameObject musicChild = new GameObject("Music");
        gameObject.AddChild(musicChild);
        Music = musicChild.AddComponent<MusicManager>();

        GameObject SFXChild = new GameObject("SoundEffects");
        gameObject.AddChild(SFXChild);
        SFX = SFXChild.AddComponent<SoundEffectsManager>();

        GameObject UIChild = new GameObject("UI");
        gameObject.AddChild(UIChild);
        UI = UIChild.AddComponent<UIAudioManager>();

        GameObject listenerEffectsChild = new GameObject("ListenerEffects");
        gameObject.AddChild(listenerEffectsChild);
        ListenerEffects = listenerEffectsChild.AddComponent<AudioListenerEffectsManager>();
    }

    // SFX GROUPS
    public static BundleKey CreateSFXBundleKey(string soundKey)
    {
        // A null or empty key produces a null BundleKey rather than a key, so callers must handle
        // null.
        if (string.IsNullOrEmpty(soundKey))
            return null;

        return new BundleKey(BundleType.AudioGroup, soundKey);
    }

    public static BundleKey CreateMusicBundleKey(string musicKey)
    {
        if (string.IsNullOrEmpty(musicKey))
            return null;

        return new BundleKey(BundleType.Music, musicKey);
    }

    /// <summary>
    /// Outside the editor, the compiler removes calls to this method along with the evaluation of
    /// their arguments. Inside the editor, each level still needs its flag enabled.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void DebugAudio(string logString, DebugType debugType = DebugType.Deep)
    {
        string fullLog = "<color=#ffffffff><b>[AUDIO] - </b></color>" + logString;

        switch (debugType)
        {
            case DebugType.Success:
                if (!debug_success) break;
                UnityEngine.Debug.Log("<color=#008000ff>" + fullLog + "</color>");
                break;
            case DebugType.Deep:
                if (!debug_deep) break;
                UnityEngine.Debug.Log("<color=#c0c0c0ff>" + fullLog + "</color>");
                break;
        }
    }

    /// <summary>
    /// Unlike DebugAudio, this method is not conditional and logs through LogError in every build.
    /// </summary>
    public void DebugAudioError(string logString)
    {
        UnityEngine.Debug.LogError(logString);
    }

    /// <summary>
    /// All three flags start false and only this method changes them, so they always hold the same
    /// value.
    /// </summary>
    public void ToggleDebugAudio()
    {
        debug_errors_formatted = !debug_errors_formatted;
        debug_success = !debug_success;
        debug_deep = !debug_deep;
    }
}
