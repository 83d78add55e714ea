/*
 * Keeps the managed props of one PropType moving into a target state, at a limited pace and within
 * a per-window budget. Each frame, once the room is ready, a prop not yet in the state is chosen
 * at random and switched. This happens only when fewer than maxPropsInState props are in the
 * state, the update interval has passed and fewer than maxPropsChangedOverTime changes occurred
 * since the last reset. The window restarts each reset time frame. The last update time, last
 * reset time and change count round-trip through user XML, and on re-entry the rule catches up on
 * time missed while away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InteractionSystem.Manager.Rules
{
    public class RuleLimitPropsInStateByType : Rule
    {
        public enum PropType
        {
            None = 0,
            Scrap = 1,
            Can = 2,
            Ice = 3,
            Coal = 4,
            Magnet = 5,
            Rubbish = 6,
            GoldNugget = 7,
            DreamCache = 8,
            SteamEgg = 9,
            Barrel = 10,
            Crate = 11,
            Feather = 12,
            GreenIce = 13,
            PurifiedIce = 14
        }

        public enum TimeUnit
        {
            Seconds = 0,
            Minutes = 1,
            Hours = 2
        }

        private const string StateAttributeName = "state";
        private const string MaxPropsAttributeName = "max";
        private const string UpdateRateName = "rate";
        private const string MaxPropsOverTimeName = "maxTotal";
        private const string TimeFrameForMaxName = "timeFrame";
        private const string UpdateTimeName = "updateTime";
        private const string PropsChangedName = "changed";
        private const string ResetTimeName = "resetTime";
        private const string TimeUnitSuffix = "Unit";

        private const string PropTypesAttributeName = "types";

        /// <summary>
        /// Design-time settings loaded by FillWithXML; rates and time frames are whole numbers in
        /// the units given by their matching TimeUnit fields.
        /// </summary>
        [SerializeField] private string state;
        [SerializeField] private int maxPropsInState;
        [SerializeField] private int updateRateWhenBelowMax;
        [SerializeField] private TimeUnit updateRateUnit;
        [SerializeField] private int maxPropsChangedOverTime;
        [SerializeField] private int timeFrameForMaxChanged;
        [SerializeField] private TimeUnit timeFrameUnit;

        [SerializeField] private PropType propType;

        /// <summary>
        /// Filled only through TryAddPropToRule; the rule stays idle while this list is empty.
        /// </summary>
        private List<Prop> propsToManage = new List<Prop>();

        /// <summary>
        /// Negative means the value has not been computed yet; after the first computation it is
        /// cached, so later edits to rate or unit are not picked up.
        /// </summary>
        private float updateRateInSeconds = -1f;

        private float resetTimeFrameInSeconds = -1f;

        //update status
        private DateTime lastUpdateTime;
        /// <summary>
        /// This value, lastUpdateTime and lastResetTime are the progress saved through ToUserXML
        /// and restored by FillWithUserXML.
        /// </summary>
        private int totalPropsChanged;
        private DateTime lastResetTime;
        private bool initialised;

        protected override RuleType Type
        {
            get { return RuleType.LimitStateByType; }
        }

        #region Update Logic

        /// <summary>
        /// Does nothing until the explorable room is ready and at least one prop is managed.
        /// </summary>
        private void Update()
        {
            if (ExplorableRoomLogic.instance == null || !ExplorableRoomLogic.instance.IsReady)
            {
                return;
            }

            if (propsToManage.Count == 0)
            {
                return;
            }

            if (!initialised)
            {
                // lastResetTime still at its default means no saved reset time was loaded. The
                // rule then fills up to the cap without sending, and the reset that follows
                // persists the state.
                if (lastResetTime == DateTime.MinValue)
                {
                    // first ever update, don't make any preceding changes
                    Debug.Log("[RULE.LIMIT] First time, update max props", gameObject);
                    CheckRule(maxPropsInState, false);
                    ResetRule(Singleton<GameCore>.Instance.CurrentTime, true);
                }
                else
                {
                    // check if already need to update rule on initialise
                    CheckRulesOnInitialise();
                }
                initialised = true;
                return;
            }

            // Updating is gated by the remaining budget and the interval, while resetting is
            // checked on its own every frame.
            if (totalPropsChanged < maxPropsChangedOverTime && ShouldUpdate())
            {
                CheckRule();
            }

            if (ShouldReset())
            {
                ResetRule(Singleton<GameCore>.Instance.CurrentTime);
            }
        }

        /// <summary>
        /// Example: a rate of 5 in Minutes gives 300 seconds. The multiplication is done on ints
        /// before the value is stored as a float.
        /// </summary>
        private float GetUpdateRateInSeconds()
        {
            if (updateRateInSeconds < 0)
            {
                switch (updateRateUnit)
                {
                    case TimeUnit.Seconds:
                        updateRateInSeconds = updateRateWhenBelowMax;
                        break;
                    case TimeUnit.Minutes:
                        updateRateInSeconds = updateRateWhenBelowMax * 60;
                        break;
                    case TimeUnit.Hours:
                        updateRateInSeconds = updateRateWhenBelowMax * 3600;
                        break;
                }
            }

            return updateRateInSeconds;
        }

        /// <summary>
        /// Example: a time frame of 2 in Hours gives 7200 seconds, and ShouldReset compares elapsed
        /// time against that.
        /// </summary>
        private float GetResetTimeFrameInSeconds()
        {
            if (resetTimeFrameInSeconds < 0)
            {
                switch (timeFrameUnit)
                {
                    case TimeUnit.Seconds:
                        resetTimeFrameInSeconds = timeFrameForMaxChanged;
                        break;
                    case TimeUnit.Minutes:
                        resetTimeFrameInSeconds = timeFrameForMaxChanged * 60;
                        break;
                    case TimeUnit.Hours:
                        resetTimeFrameInSeconds = timeFrameForMaxChanged * 3600;
                        break;
                }
            }

            return resetTimeFrameInSeconds;
        }

        #endregion update logic

        #region Rule Core Functionality

        /// <summary>
        /// Props already in the target state are counted, and the rest become candidates. At most
        /// min(amountToUpdate, maxPropsInState - count) candidates change, each picked at random
        /// without repeats, and the loop stops once the budget is spent. Example: with a cap of 3,
        /// one prop in the state, four candidates, amountToUpdate 5 and budget left, two props
        /// change. Every managed prop needs a current state.
        /// </summary>
        private void CheckRule(int amountToUpdate = 1, bool sendUpdate = true)
        {
            // The update timer restarts even when nothing changes.
            lastUpdateTime = Singleton<GameCore>.Instance.CurrentTime;

            int count = 0;
            List<int> validChangesIndexes = new List<int>();
            for (int i = 0; i < propsToManage.Count; i++)
            {
                if (propsToManage[i].stateMachine.CurrentState.StateName == state)
                {
                    count++;
                }
                else
                {
                    validChangesIndexes.Add(i);
                }
            }

            if (count < maxPropsInState && validChangesIndexes.Count > 0)
            {
                amountToUpdate = Mathf.Min(amountToUpdate, maxPropsInState - count);
                for (int i = 0; i < amountToUpdate; i++)
                {
                    if (validChangesIndexes.Count == 0 || totalPropsChanged >= maxPropsChangedOverTime)
                    {
                        break;
                    }

                    // Unity's integer Random.Range excludes the upper bound, so the index always
                    // falls within the candidate list.
                    int index = UnityEngine.Random.Range(0, validChangesIndexes.Count);
                    var prop = propsToManage[validChangesIndexes[index]];
                    prop.ChangeState(state);

                    validChangesIndexes.RemoveAt(index);
                    Debug.Log("[RULE.LIMIT] Change prop state " + prop.stateMachine.CurrentState.StateName, prop);

                    totalPropsChanged++;
                }

                // Persists whenever the cap and candidate test passed, even if the budget stopped
                // the loop before any change.
                if (sendUpdate)
                {
                    PropManager.Instance.UpdateRule(this);
                }
            }
        }

        /// <summary>
        /// Starts a new budget window at resetTime, which may lie in the past during catch-up.
        /// </summary>
        private void ResetRule(DateTime resetTime, bool sendUpdate = true)
        {
            Debug.Log("[RULE.LIMIT] Reset", gameObject);
            lastResetTime = resetTime;
            totalPropsChanged = 0;

            if (sendUpdate)
            {
                PropManager.Instance.UpdateRule(this);
            }
        }

        //Checking if we missed any time while out of the room and adjusting accordingly
        private void CheckRulesOnInitialise()
        {
            // ShouldUpdate sets lastUpdateTime to now when the cap is already met, so no catch-up
            // happens in that case.
            if (ShouldUpdate())
            {
                //checks if rule should reset (if more than a day passed since last reset) and act accordingly 
                if (ShouldReset())
                {
                    // Example: with a 60-second rate, a 3600-second frame and the last update 5000
                    // seconds ago, the reset is placed 3600 seconds back. Then 1400 / 60 = 23
                    // changes are attempted before the reset and 3600 / 60 = 60 after it. Only the
                    // final rule update is sent.
                    DateTime timeAtReset = Singleton<GameCore>.Instance.CurrentTime.Subtract(
                       TimeSpan.FromSeconds(GetResetTimeFrameInSeconds()));
                    // If lastUpdateTime is later than timeAtReset, this amount is negative and
                    // CheckRule changes nothing.
                    int amount = (int)((timeAtReset - lastUpdateTime).TotalSeconds / GetUpdateRateInSeconds());
                    CheckRule(amount, false);
                    ResetRule(timeAtReset, false);
                    amount =
                        (int)((Singleton<GameCore>.Instance.CurrentTime - timeAtReset).TotalSeconds /
                              GetUpdateRateInSeconds());
                    CheckRule(amount, false);
                    PropManager.Instance.UpdateRule(this);
                }
                else
                {
                    // With no reset due, one change is allowed per elapsed interval; for example,
                    // 250 seconds at a 60-second rate allows 4.
                    int amount =
                        (int)((Singleton<GameCore>.Instance.CurrentTime - lastUpdateTime).TotalSeconds /
                              GetUpdateRateInSeconds());
                    Debug.Log("[RULE.LIMIT] Initialise, try change: " + amount, gameObject);
                    CheckRule(amount);
                }
            }
        }

        /// <summary>
        /// Uses a strict comparison, so an interval of exactly the rate does not yet count as
        /// elapsed. While the cap is met, the timer keeps restarting, so the interval counts from
        /// when the count first drops below the cap.
        /// </summary>
        private bool ShouldUpdate()
        {
            int count = 0;

            for (int i = 0; i < propsToManage.Count; i++)
            {
                if (propsToManage[i].stateMachine.CurrentState.StateName == state)
                {
                    count++;
                }
            }

            if (count >= maxPropsInState)
            {
                lastUpdateTime = Singleton<GameCore>.Instance.CurrentTime;
                return false;
            }
            return (Singleton<GameCore>.Instance.CurrentTime - lastUpdateTime).TotalSeconds > GetUpdateRateInSeconds();
        }

        /// <summary>
        /// A default lastResetTime makes the elapsed time huge, so this returns true.
        /// </summary>
        private bool ShouldReset()
        {
            return (Singleton<GameCore>.Instance.CurrentTime - lastResetTime).TotalSeconds >
                    GetResetTimeFrameInSeconds();

        }

        #endregion core rule functionality

        #region Loading Rule from xml

        /// <summary>
        /// Accepts only props whose limit-rule type matches this rule's propType, and each prop at
        /// most once.
        /// </summary>
        public void TryAddPropToRule(Prop prop)
        {
            if (propType == prop.propTypeForLimitRule && !propsToManage.Contains(prop))
            {
                propsToManage.Add(prop);
            }
        }

        /// <summary>
        /// Missing integers read as 0, so a missing unit means Seconds and a missing types value
        /// means PropType None.
        /// </summary>
        protected override void FillWithXML(XMLNode node)
        {
            if (node == null)
            {
                return;
            }

            state = node.GetAttribute(StateAttributeName);
            key = node.GetString("key");
            maxPropsInState = node.GetInteger(MaxPropsAttributeName).GetValueOrDefault();

            updateRateWhenBelowMax = node.GetInteger(UpdateRateName).GetValueOrDefault();
            updateRateUnit = (TimeUnit)node.GetInteger("rateUnit").GetValueOrDefault();

            maxPropsChangedOverTime = node.GetInteger(MaxPropsOverTimeName).GetValueOrDefault();
            timeFrameForMaxChanged = node.GetInteger(TimeFrameForMaxName).GetValueOrDefault();
            timeFrameUnit = (TimeUnit)node.GetInteger("timeFrameUnit").GetValueOrDefault();

            propType = (PropType)node.GetInteger(PropTypesAttributeName).GetValueOrDefault();
        }

        /// <summary>
        /// Restores the progress written by ToUserXML; a missing "changed" attribute resets the
        /// count to 0.
        /// </summary>
        public override void FillWithUserXML(XMLNode node)
        {
            if (node == null)
            {
                return;
            }

            node.TryGetAttributeValue(UpdateTimeName, out lastUpdateTime);
            node.TryGetAttributeValue(ResetTimeName, out lastResetTime);
            totalPropsChanged = node.GetInteger(PropsChangedName).GetValueOrDefault();
        }

        /// <summary>
        /// Returns null until the first reset has set lastResetTime, so PropManager.UpdateRule
        /// sends nothing before then. The node comes from base.ToXML, so it also carries the type
        /// attribute that FromXML needs.
        /// </summary>
        public override XMLNode ToUserXML()
        {
            if (lastResetTime == DateTime.MinValue)
            {
                return null;
            }

            var node = base.ToXML();

            node.SetAttribute("key", key);
            node.SetAttribute(UpdateTimeName, Utils.TimeToServerFormat(lastUpdateTime, false));
            node.SetAttribute(ResetTimeName, Utils.TimeToServerFormat(lastResetTime, false));
            node.SetAttribute(PropsChangedName, totalPropsChanged.ToString());

            return node;
        }

        /// <summary>
        /// Writes the same attribute names that FillWithXML reads, so a rule survives a round trip;
        /// a rule with no target state returns null.
        /// </summary>
        public override XMLNode ToXML()
        {
            if (string.IsNullOrEmpty(state))
            {
                return null;
            }

            var node = base.ToXML();
            if (node == null)
            {
                return null;
            }

            node.SetAttribute("key", key);

            node.SetAttribute(StateAttributeName, state);
            node.SetAttribute(MaxPropsAttributeName, maxPropsInState.ToString());

            node.SetAttribute(UpdateRateName, updateRateWhenBelowMax.ToString());
            node.SetAttribute("rateUnit", ((int)updateRateUnit).ToString());

            node.SetAttribute(MaxPropsOverTimeName, maxPropsChangedOverTime.ToString());
            node.SetAttribute(TimeFrameForMaxName, timeFrameForMaxChanged.ToString());
            node.SetAttribute("timeFrameUnit", ((int)timeFrameUnit).ToString());

            node.SetAttribute(PropTypesAttributeName, ((int)propType).ToString());

            return node;
        }

        #endregion xml

        /// <summary>
        /// Forces every managed prop into the target state, bypassing the cap, the budget and all
        /// timers, and persists nothing.
        /// </summary>
        public override void Debug_UpdateAllProps()
        {
            base.Debug_UpdateAllProps();
            foreach (var prop in propsToManage)
            {
                prop.ChangeState(state);
            }
        }
    }
}
