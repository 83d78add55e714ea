/*
 * Starts and stops particle systems in an inspector-filled list, one by index, all at once, or
 * from a list of flags matched index by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCParticleHolder : MonoBehaviour
{
    public List<ParticleSystem> particleList;

    public void Play(int index)
    {
        particleList[index].Play();
    }

    public void Stop(int index)
    {
        particleList[index].Stop();
    }

    public void StopAll()
    {
        foreach(ParticleSystem p in particleList)
        {
            p.Stop();
        }
    }

    public void PlayAll()
    {
        foreach (ParticleSystem p in particleList)
        {
            p.Play();
        }
    }

    public void SetActiveFromValues(List<bool> values)
    {
        // Runs only to the shorter list's length: a true flag plays, false stops, and null entries
        // are left alone.
        for (int i = 0; i < values.Count && i < particleList.Count; ++i)
        {
            if (particleList[i] != null)
            {
                if (values[i])
                {
                    Play(i);
                }
                else if (!values[i])
                {
                    Stop(i);
                }
            }
        }
    }
}
