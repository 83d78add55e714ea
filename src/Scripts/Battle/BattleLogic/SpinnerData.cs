/*
 * Holds the settings for one spinner (hand mode, wedge mode, speed and wedges) and lets them be
 * adjusted before it is shown. The constructor keeps only wedges with non-zero width. The three
 * chance methods read the ratios of the "N", "S" and "M" wedges into normalRatio, missRatio and
 * specialRatio, normalise those ratios to sum to 1, and move share between them. They then rebuild
 * the wedge list through SpinnerMoveDefn.GetWedges. When several wedges share an action type, the
 * last one read sets its ratio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    public class SpinnerData
    {
        public enum HandModeType
        {
            Normal,
            PingPong,
            Reverse,
        }

        public enum WedgeModeType
        {
            Normal,
            Hidden,
        }

        public HandModeType HandMode { get; set; }
        public WedgeModeType WedgeMode { get; set; }
        public float Speed { get; set; }
        public IEnumerable<SpinnerWedgeData> Wedges { get { return this.wedges; } }
        private List<SpinnerWedgeData> wedges;

        public SpinnerWedgeData GetWedge(int index)
        {
            // An out-of-range index returns a default wedge instead of throwing.
            if (index < 0 || index >= this.wedges.Count)
            {
                return new SpinnerWedgeData();
            }

            return this.wedges[index];
        }

        public void MultiplySpinnerSpeed(float multiplier)
        {
            // A multiplier of about zero is ignored, so the speed is left unchanged instead of
            // dropping to zero.
            if (Mathf.Abs(multiplier) < Mathf.Epsilon)
                return;

            Speed = Speed * multiplier;
        }

        /// <summary>
        /// Moves up to increaseValue of share into specialRatio ("M"). It takes first from
        /// normalRatio ("N") and then from missRatio ("S"). Example: N 0.5, S 0.3, M 0.2 with
        /// increaseValue 0.6 gives N 0, S 0.2, M 0.8.
        /// </summary>
        public void IncreaseMissChance(float increaseValue)
        {
            float missRatio = 0.0f;
            float specialRatio = 0.0f;
            float normalRatio = 0.0f;
            foreach (var wedge in this.wedges)
            {
                if (wedge.ActionType == "N")
                    normalRatio = wedge.Ratio;
                if (wedge.ActionType == "S")
                    missRatio = wedge.Ratio;
                if (wedge.ActionType == "M")
                    specialRatio = wedge.Ratio;
            }

            // Dividing by the total turns the ratios into fractions of 1, so increaseValue is a
            // share of the whole spinner.
            var total = missRatio + specialRatio + normalRatio;
            missRatio /= total;
            specialRatio /= total;
            normalRatio /= total;

            var value = increaseValue;
            var remove = Math.Min(value, normalRatio);
            normalRatio -= remove;
            value -= remove;
            remove = Math.Min(value, missRatio);
            missRatio -= remove;
            value -= remove;
            // Only the amount actually removed is added, so the total stays 1 even when
            // increaseValue exceeds the available share.
            specialRatio += increaseValue - value;

            this.wedges = SpinnerMoveDefn.GetWedges(missRatio, specialRatio, normalRatio);
        }

        /// <summary>
        /// Moves up to increaseValue of share into missRatio ("S"). By default it takes from
        /// specialRatio ("M") first and then from normalRatio ("N"). Passing false takes from "N"
        /// first. Example with false: N 0.5, S 0.3, M 0.2 and increaseValue 0.1 gives N 0.4, S 0.4,
        /// M 0.2.
        /// </summary>
        public void IncreaseSpecialChance(float increaseValue, bool reduceMissFirst = true)
        {
            float missRatio = 0.0f;
            float specialRatio = 0.0f;
            float normalRatio = 0.0f;
            foreach (var wedge in this.wedges)
            {
                if (wedge.ActionType == "N")
                    normalRatio = wedge.Ratio;
                if (wedge.ActionType == "S")
                    missRatio = wedge.Ratio;
                if (wedge.ActionType == "M")
                    specialRatio = wedge.Ratio;
            }

            var total = missRatio + specialRatio + normalRatio;
            missRatio /= total;
            specialRatio /= total;
            normalRatio /= total;

            var value = increaseValue;
            if (reduceMissFirst)
            {
                var remove = Math.Min(value, specialRatio);
                specialRatio -= remove;
                value -= remove;
                remove = Math.Min(value, normalRatio);
                normalRatio -= remove;
                value -= remove;
                missRatio += increaseValue - value;
            }
            else
            {
                var remove = Math.Min(value, normalRatio);
                normalRatio -= remove;
                value -= remove;
                remove = Math.Min(value, specialRatio);
                specialRatio -= remove;
                value -= remove;
                missRatio += increaseValue - value;
            }

            this.wedges = SpinnerMoveDefn.GetWedges(missRatio, specialRatio, normalRatio);
        }

        /// <summary>
        /// Moves up to decreaseValue of share from missRatio ("S") into normalRatio ("N"). Example:
        /// S 0.3 with decreaseValue 0.5 moves only 0.3, leaving S at 0.
        /// </summary>
        public void DecreaseSpecialChance(float decreaseValue)
        {
            float missRatio = 0.0f;
            float specialRatio = 0.0f;
            float normalRatio = 0.0f;
            foreach (var wedge in this.wedges)
            {
                if (wedge.ActionType == "N")
                    normalRatio = wedge.Ratio;
                if (wedge.ActionType == "S")
                    missRatio = wedge.Ratio;
                if (wedge.ActionType == "M")
                    specialRatio = wedge.Ratio;
            }

            var total = missRatio + specialRatio + normalRatio;
            missRatio /= total;
            specialRatio /= total;
            normalRatio /= total;

            var value = Mathf.Min(decreaseValue, missRatio);
            normalRatio += value;
            missRatio -= value;
            this.wedges = SpinnerMoveDefn.GetWedges(missRatio, specialRatio, normalRatio);
        }

        public SpinnerData(float baseSpeed, List<SpinnerWedgeData> wedges)
        {
            this.HandMode = HandModeType.Normal;
            this.WedgeMode = WedgeModeType.Normal;
            this.Speed = baseSpeed;

            var newWedges = new List<SpinnerWedgeData>();
            foreach (var wedge in wedges)
            {
                // Wedges whose start and end angles match would have zero width, so they are
                // dropped.
                if (Mathf.Abs(wedge.StartAngle - wedge.EndAngle) < Mathf.Epsilon)
                {
                    continue;
                }

                newWedges.Add(wedge);
            }

            this.wedges = newWedges;
        }
    }
}
