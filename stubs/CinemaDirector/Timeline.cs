// Stand-in for CinemaDirector's timeline parts: items (events and actions), tracks, track groups and the editor attributes.
using System;
using UnityEngine;

namespace CinemaDirector
{
    public enum CutsceneItemGenre
    {
        GenericAction, GlobalItem, GlobalAction, ActionItem, ActionClip, ActorEvent, AnimationItem,
        CameraItem, WaitItem, PropTrack
    }

    public enum TimelineTrackGenre { ActorTrack }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CutsceneItemAttribute : Attribute
    {
        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TimelineTrackAttribute : Attribute
    {
        public TimelineTrackAttribute(string label, TimelineTrackGenre genre, params CutsceneItemGenre[] allowedItemGenres) { }
    }

    // An item on a track; fires when the cutscene's time reaches Firetime.
    public abstract class TimelineItem : MonoBehaviour
    {
        public float Firetime;

        public virtual void Initialize() { }
    }

    public abstract class CinemaGlobalEvent : TimelineItem
    {
        public abstract void Trigger();
    }

    // An item that lasts Duration seconds: Trigger at its start, UpdateTime while it runs, End after.
    public abstract class CinemaGlobalAction : TimelineItem
    {
        public float Duration;

        public abstract void Trigger();
        public virtual void UpdateTime(float time, float deltaTime) { }
        public virtual void SetTime(float time, float deltaTime) { }
        public abstract void End();
        public virtual void ReverseTrigger() { }
        public virtual void ReverseEnd() { }
        public virtual void Stop() { }
    }

    // An event acting on the actor of its track group.
    public abstract class CinemaActorEvent : TimelineItem
    {
        public ActorTrackGroup ActorTrackGroup => GetComponentInParent<ActorTrackGroup>();

        public abstract void Trigger(GameObject actor);
        public virtual void Reverse(GameObject actor) { }
    }

    // A track whose items act on the actor of its group.
    public class ActorItemTrack : MonoBehaviour { }

    public class ActorTrackGroup : MonoBehaviour
    {
        public Transform Actor;
    }
}
