/*
 * Records a value as a trail of keyframes and answers queries by elapsed time or by distance
 * travelled. A coroutine samples the subclass's value every frame and stores a keyframe when the
 * value has moved more than minRecordDistance from the last stored one. Each keyframe carries the
 * running total distance and the Time.smoothDeltaTime summed since Start. Keyframes are appended
 * in order of time and distance, which keeps the list sorted for the binary searches, and the
 * oldest is dropped once maxKeyframes is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TrailRecorder<T> : MonoBehaviour
{
    /// <summary>
    /// Distance is cumulative along the trail, and Time uses the recorder's own clock, which starts
    /// at 0, not Time.time.
    /// </summary>
    private struct Keyframe
    {
        public T Value;
        public float Distance;
        public float Time;
    }

    /// <summary>
    /// Orders keyframes by ascending Time for List.BinarySearch; the distance comparer does the
    /// same with Distance.
    /// </summary>
    private class KeyframeTimeComparer : IComparer<TrailRecorder<T>.Keyframe>
    {
        public int Compare(TrailRecorder<T>.Keyframe a, TrailRecorder<T>.Keyframe b)
        {
            if (b.Time < a.Time)
                return 1;
            else if (b.Time > a.Time)
                return -1;
            else
                return 0;
        }
    }

    private class KeyframeDistanceComparer : IComparer<TrailRecorder<T>.Keyframe>
    {
        public int Compare(TrailRecorder<T>.Keyframe a, TrailRecorder<T>.Keyframe b)
        {
            if (b.Distance < a.Distance)
                return 1;
            else if (b.Distance > a.Distance)
                return -1;
            else
                return 0;
        }
    }

    [SerializeField] private float minRecordDistance = 15.0f;
    [SerializeField] private int maxKeyframes = 30;

    private List<TrailRecorder<T>.Keyframe> keyframes;
    /// <summary>
    /// Reused probe for the binary searches, so each call only sets the field it searches by.
    /// </summary>
    private TrailRecorder<T>.Keyframe searchKf;
    private TrailRecorder<T>.KeyframeTimeComparer keyframeTimeComparer;
    private TrailRecorder<T>.KeyframeDistanceComparer keyframeDistanceComparer;

    private bool StartedRecording
    {
        get
        {
            return keyframes.Count > 0;
        }
    }

    public float LastRecordedTime
    {
        get
        {
            if (!StartedRecording)
                return 0;
            return keyframes[keyframes.Count - 1].Time;
        }
    }

    public float LastRecordedDistance
    {
        get
        {
            if (!StartedRecording)
                return 0;
            return keyframes[keyframes.Count - 1].Distance;
        }
    }

    protected abstract T GetCurrentValue();
    protected abstract float CalculateDistance(T a, T b);
    protected abstract T LerpPercentage(T a, T b, float percentage);
    protected abstract T LerpDistance(T a, T b, float distance);

    /// <summary>
    /// The list must exist before any query, since StartedRecording reads its Count.
    /// </summary>
    private void Awake()
    {
        keyframes = new List<TrailRecorder<T>.Keyframe>();
        searchKf = new TrailRecorder<T>.Keyframe();
        keyframeTimeComparer = new TrailRecorder<T>.KeyframeTimeComparer();
        keyframeDistanceComparer = new TrailRecorder<T>.KeyframeDistanceComparer();
    }

    private void Start()
    {
        StartCoroutine(UpdatePointsCoroutine());
    }

    private IEnumerator UpdatePointsCoroutine()
    {
        // The first sample is the baseline, so no keyframe is stored until the value moves more
        // than minRecordDistance away from it.
        T last = GetCurrentValue();
        T value;
        float distance = 0;
        float currentTime = 0;
        float totalDist = 0;
        while (true)
        {
            value = GetCurrentValue();
            // Measured from the last stored value, so slow movement adds up over frames until it
            // passes the threshold; e.g. with 15, a move from 0 to 20 stores a keyframe that adds
            // 20 to the total distance.
            distance = CalculateDistance(value, last);
			
            // Setting distance to zero ends the loop after one pass, so at most one keyframe is
            // stored per frame.
            while (distance > minRecordDistance)
            {
                last = value;
                totalDist += distance;
                distance = 0;
                PushKeyframe(PopKeyframe(), last, totalDist, currentTime);
            }
            yield return null;
            // The clock advances after the yield, so the time stored in a frame is the sum of
            // smoothDeltaTime over the earlier frames.
            currentTime += Time.smoothDeltaTime;
        }
    }

    /// <summary>
    /// Below maxKeyframes it returns a new keyframe; at the cap it removes the oldest entry at
    /// index 0 and returns it to be overwritten, so the count never exceeds maxKeyframes.
    /// </summary>
    private TrailRecorder<T>.Keyframe PopKeyframe()
    {
        if (keyframes.Count < maxKeyframes)
        {
            return new TrailRecorder<T>.Keyframe();
        }
        TrailRecorder<T>.Keyframe kf = keyframes[0];
        keyframes.RemoveAt(0);
        return kf;
    }

    private void PushKeyframe(TrailRecorder<T>.Keyframe kf, T newValue, float distance, float time)
    {
        kf.Value = newValue;
        kf.Distance = distance;
        kf.Time = time;
        keyframes.Add(kf);
    }
	
    private int GetKeyframeIndexAtTime(float time)
    {
        if (!StartedRecording)
        {
            return -1;
        }
        searchKf.Time = time;
        // BinarySearch returns a match's index or the complement of the next larger element's
        // index; ~ turns the second case into that index, so the result lies in 0..Count.
        int a = keyframes.BinarySearch(searchKf, keyframeTimeComparer);
        if (a < 0)
        {
            a = ~a;
        }
        return a;
    }
	
    private int GetKeyframeIndexAtDistance(float distance)
    {
        if (!StartedRecording)
        {
            return -1;
        }
        searchKf.Distance = distance;
        int a = keyframes.BinarySearch(searchKf, keyframeDistanceComparer);
        if (a < 0)
        {
            a = ~a;
        }
        return a;
    }

    public T GetValueAtTime(float time)
    {
        int a = GetKeyframeIndexAtTime(time);
        // -1 means nothing has been recorded yet, so the default value is returned.
        if (a < 0)
            return default(T);
        T result;
        // Index 0 means the time is at or before the first keyframe and Count means it is past the
        // last one; both return that end's value.
        if (a == 0)
        {
            result = keyframes[0].Value;
        }
        else if (a >= keyframes.Count)
        {
            result = keyframes[keyframes.Count - 1].Value;
        }
        else
        {
            TrailRecorder<T>.Keyframe keyframe = keyframes[a - 1];
            TrailRecorder<T>.Keyframe keyframe2 = keyframes[a];
            // Fraction between the two keyframes around the query; e.g. times 1.0 and 1.5 with a
            // query of 1.2 give t = 0.2 / 0.5 = 0.4.
            float t = Mathf.Abs(time - keyframe.Time) / Mathf.Abs(keyframe2.Time - keyframe.Time);
            result = LerpPercentage(keyframe.Value, keyframe2.Value, t);
        }
        return result;
    }

    public float GetTimeAtDistance(float distance)
    {
        int a = GetKeyframeIndexAtDistance(distance);
        if (a < 0)
            return 0;
        float result;
        if (a == 0)
        {
            result = keyframes[0].Time;
        }
        else if (a >= keyframes.Count)
        {
            result = keyframes[keyframes.Count - 1].Time;
        }
        else
        {
            TrailRecorder<T>.Keyframe keyframe = keyframes[a - 1];
            TrailRecorder<T>.Keyframe keyframe2 = keyframes[a];
            float t = Mathf.Abs(distance - keyframe.Distance) / Mathf.Abs(keyframe2.Distance - keyframe.Distance);
            // Mathf.Lerp clamps t to 0..1, while LerpPercentage leaves clamping to the subclass.
            result = Mathf.Lerp(keyframe.Time, keyframe2.Time, t);
        }
        return result;
    }

    public T GetValueAtDistance(float distance)
    {
        int a = GetKeyframeIndexAtDistance(distance);
        if(a < 0)
            return default(T);
        T result;
        if(a == 0)
        {
            result = keyframes[0].Value;
        }
        else if (a >= keyframes.Count)
        {
            result = keyframes[keyframes.Count - 1].Value;
        }
        else
        {
            TrailRecorder<T>.Keyframe keyframe = keyframes[a - 1];
            TrailRecorder<T>.Keyframe keyframe2 = keyframes[a];
            float t = Mathf.Abs(distance - keyframe.Distance) / Mathf.Abs(keyframe2.Distance - keyframe.Distance);
            result = LerpPercentage(keyframe.Value, keyframe2.Value, t);
        }
        return result;
    }

    /// <summary>
    /// Clamps and interpolates the same way as GetValueAtTime, but returns the cumulative distance.
    /// </summary>
    public float GetDistanceAtTime(float time)
    {
        int a = GetKeyframeIndexAtTime(time);
        if(a < 0)
            return 0;
        float result;
        if (a == 0)
        {
            result = keyframes[0].Distance;
        }
        else if (a >= keyframes.Count)
        {
            result = keyframes[keyframes.Count - 1].Distance;
        }
        else
        {
            TrailRecorder<T>.Keyframe keyframe = keyframes[a - 1];
            TrailRecorder<T>.Keyframe keyframe2 = keyframes[a];
            float t = Mathf.Abs(time - keyframe.Time) / Mathf.Abs(keyframe2.Time - keyframe.Time);
            result = Mathf.Lerp(keyframe.Distance, keyframe2.Distance, t);
        }
        return result;
    }
}
