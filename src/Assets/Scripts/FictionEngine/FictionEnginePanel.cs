using UnityEngine;

// The fact or fiction engine's panel: the learning machine opens it and hands it the activity's facts and
// fictions, which its constructor fires into the machine (already linked when the activity is complete).
public class FictionEnginePanel : UIGamePanel
{
    public FictionEngineConstructor constructor;

    /// <summary>
    /// Call before ShowEngine; the constructor's flag defaults to true.
    /// </summary>
    public void SetCompletedState(bool completed)
    {
        constructor.SetCompletedState(completed);
    }

    public void ShowEngine(FictionEngineData data)
    {
        constructor.ParseData(data);
    }
}
