/*
 * Wraps the overworld spinner controller in a game panel. Awake builds one SpinnerData from the
 * static ratios and base speed. Show hands that data to the spinner together with a callback that
 * sends "SpinnerClose" to BattleRoomLogic when the spinner finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battle;

namespace Battle
{
    public class UIOverworldSpinnerPanel : UIGamePanel
    {
        [SerializeField]
        private OverworldSpinnerController spinner;

        /// <summary>
        /// These statics are read only in Awake. They must be set before the panel awakes, and
        /// later changes do not alter an existing panel's data.
        /// </summary>
        public static float ratioSpec;
        public static float ratioMiss;
        public static float ratioNorm;
        public static float baseSpeed = 0.5f;

        #region Fields
        private SpinnerData data;
        private Action<string> onHide;
        private List<SpinnerWedgeData> wedgeData;
        #endregion Fields

        #region Properties
        public OverworldSpinnerController Spinner { get { return spinner; } }
        #endregion Properties

        void Awake()
        {
            // The same data instance is reused on every Show of this panel.
            wedgeData = SpinnerMoveDefn.GetWedges(ratioSpec, ratioMiss, ratioNorm);
            data = new SpinnerData(baseSpeed, wedgeData);
        }

        public override void Show()
        {
            base.Show();

            bool waitingForAction = false;
            string actionType = "";
            bool canScaleEnemyHealth = false;

            // The spinner invokes this with the chosen action type after its stop delay.
            onHide = delegate (string aT) {
                waitingForAction = false;
                actionType = aT;
                canScaleEnemyHealth = false;

                BattleRoomLogic.Instance.StateChange("SpinnerClose");
                return;
            };
            spinner.Show(data, onHide);
        }

        public override void Hide()
        {
            base.Hide();

            spinner.Hide();
        }
    }
}
