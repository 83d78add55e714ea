/// <summary>
/// Pairs a sound key with its load state; a new instance starts as Pending.
/// </summary>
public class SoundEffect
{
    public enum SoundLoadState
    {
        Pending,
        Loaded,
        Failed,
    }

    public SoundEffect(string soundKey)
    {
        key = soundKey;
    }

    public SoundLoadState loadState;
    public string key;
}
