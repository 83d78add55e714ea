/*
 * Makes the child shards sparkle by replaying the alpha tweens of a random subset of them, then
 * scheduling the next round six seconds later. Start collects the TweenAlpha components from the
 * children and resets them before the first round.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Map
{
    public class ShardReflectionController : MonoBehaviour
    {
        public List<TweenAlpha> alphas = new List<TweenAlpha>();

        void Start()
        {
            alphas = GetComponentsInChildren<TweenAlpha>().ToList();

            for (int i = 0; i < alphas.Count - 1; i++)
            {
                alphas[i].ResetToBeginning();
            }

            SparkReflections();
        }

        void SparkReflections()
        {
            // After shuffling, the first numberToSpark entries are the random subset that gets
            // replayed.
            alphas.Shuffle();
            int numberToSpark = Random.Range(alphas.Count / 2, alphas.Count / 3);

            for (int i = 0; i < numberToSpark; i++)
            {
                alphas[i].ResetToBeginning();
                alphas[i].PlayForward();
            }

            // Invoked by name, so the method reschedules itself every 6 seconds.
            Invoke("SparkReflections", 6f);
        }
    }
}
