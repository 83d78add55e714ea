// Stand-in for CinemaDirector's Cutscene: plays the timeline items under it in time order, frame by frame, and raises CutsceneFinished.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CinemaDirector
{
    public enum CutsceneState { Inactive, Playing, Paused }

    public class CutsceneEventArgs : EventArgs { }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public class Cutscene : MonoBehaviour
    {
        // 0 (the default) means "until the last item has ended".
        public float Duration;

        public event CutsceneHandler CutsceneFinished;

        public CutsceneState State { get; private set; }
        public float RunningTime { get; private set; }

        private List<TimelineItem> items;
        private HashSet<TimelineItem> started, ended;

        // Caches the items of every track, in time order.
        public void Optimize()
        {
            items = GetComponentsInChildren<TimelineItem>(true)
                .Select((item, index) => (item, index))
                .OrderBy(p => p.item.Firetime).ThenBy(p => p.index)
                .Select(p => p.item).ToList();
        }

        public void Play()
        {
            if (State == CutsceneState.Playing) return;
            if (State == CutsceneState.Inactive)
            {
                if (items == null) Optimize();
                RunningTime = 0f;
                started = new HashSet<TimelineItem>();
                ended = new HashSet<TimelineItem>();
                foreach (var item in items) if (item) item.Initialize();
            }
            State = CutsceneState.Playing;
        }

        public void Pause()
        {
            if (State == CutsceneState.Playing) State = CutsceneState.Paused;
        }

        private float EffectiveDuration
        {
            get
            {
                if (Duration > 0f) return Duration;
                float end = 0f;
                foreach (var item in items)
                    if (item) end = Mathf.Max(end, item.Firetime + (item is CinemaGlobalAction a ? a.Duration : 0f));
                return end;
            }
        }

        private void Update()
        {
            if (State != CutsceneState.Playing) return;
            float duration = EffectiveDuration;
            float dt = Time.deltaTime;
            RunningTime = Mathf.Min(RunningTime + dt, duration);
            Advance(RunningTime, dt);
            if (State == CutsceneState.Playing && RunningTime >= duration)
            {
                State = CutsceneState.Inactive;
                CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
            }
        }

        private void Advance(float time, float dt)
        {
            foreach (var item in items.ToList())
            {
                if (!item || ended.Contains(item) || item.Firetime > time) continue;
                if (item is CinemaGlobalAction action)
                {
                    float local = time - action.Firetime;
                    if (started.Add(item)) action.Trigger();
                    if (local < action.Duration) action.UpdateTime(local, dt);
                    else { action.End(); ended.Add(item); }
                    continue;
                }
                started.Add(item);
                ended.Add(item);
                if (item is CinemaGlobalEvent globalEvent) globalEvent.Trigger();
                else if (item is CinemaActorEvent actorEvent)
                {
                    var group = actorEvent.ActorTrackGroup;
                    actorEvent.Trigger(group != null && group.Actor ? group.Actor.gameObject : null);
                }
            }
        }
    }
}
