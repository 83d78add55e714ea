/*
 * Joins the battle room and prepares everything the player needs before the first round. It builds
 * the battle UI, shows the battle panel, applies render and camera settings and attaches the
 * avatar listener. It then syncs the round state and waits until every user in the room has a
 * status variable. After syncing combatants, it waits for the local combatant to finish
 * initialising while it drives the loading progress bar. Finally it reports OnLoaded(true),
 * records StartTime, and chooses the next state from the round's win state.
 */
using System.Collections;
using Sfs2X.Entities;
using Tracking;
using UnityEngine;

namespace Battle
{
    public class JoiningBattleState : BaseBattleLogicState
    {
        /// <summary>
        /// Share of the loading bar given to UI creation. The remaining 0.8 follows controller
        /// initialisation up to CombatantLoadingProgress.
        /// </summary>
        private const float UICreationProgress = 0.2f;
        private const float CombatantLoadingProgress = 1f;

        public override bool IsReady { get { return false; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            context.SetUserBattleState("init");
            Singleton<TrackingManager>.Instance.OnActivity(ActivityType.BattleStart);

            float currLoadingProgress = context.LoadingProgress;
            {
                // The UI coroutine is stepped by hand inside this coroutine, and each value it
                // yields is passed through.
                var Itr = context.CreateUICoroutine();
                while(Itr.MoveNext())
                    yield return Itr.Current;
            }

            // Example: progress at 0.0 before the UI step becomes 0.2 afterwards.
            context.LoadingProgress = currLoadingProgress + UICreationProgress;

            ShowBattleUIPanel(context);

            Initialise(context);

            context.SyncRoundState();
            Debug.Log("[BATTLE] Initialising combatants");
            bool hasAllUserVariables;
            // wait for data to sync
            do
            {
                hasAllUserVariables = true;
                foreach(var user in context.BattleRoom.UserList)
                {
                    // A user named "player1" needs a "player1_status" room variable before
                    // combatants can be synced.
                    if (context.BattleRoom.GetVariable(user.Name + "_status") == null)
                    {
                        hasAllUserVariables = false;
                        break;
                    }
                }

                // This yields once per pass even when all variables are present, so the loop
                // always takes at least one frame.
                yield return null;
            } while (!hasAllUserVariables);
            context.SyncCombatants();

            var waiting = true;
            while(waiting)
            {
                yield return null;

                if(context.CombatantManager.Me.IsInitialised)
                {
                    waiting = false;
                }

                // Example: if controller initialisation is half done, progress is 0.2 + 0.5 × 0.8
                // = 0.6. This ignores the value saved before UI creation.
                context.LoadingProgress = UICreationProgress + (context.CombatantManager.ControllerInitialisationPercentage * 0.8f);
            }

            context.LoadingProgress = CombatantLoadingProgress;
            context.OnLoaded(true);
            UnityEngine.Debug.Log("[BATTLE] Joined room with mob \"" + context.MobData.Name + "\", now ready for battle!");

            // LeavingBattleState subtracts this from the current time to log how long the session
            // lasted.
            context.StartTime = Time.realtimeSinceStartup;
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            switch(context.RoundState.WinState)
            {
                case RoundState.WinStateType.Pending:
                    return new InRoundState();
                case RoundState.WinStateType.HasWon:
                    return new ShowingWinBattleState();
                case RoundState.WinStateType.HasLost:
                    return new ShowingLoseBattleState();
                default:
                    throw new System.NotImplementedException();
            }
        }

        private static void Initialise(BattleLogicContext context)
        {
            InitialiseRenderSettings();
            context.SetAvatarListener(CreateAvatarListener());
        }

        private static void InitialiseRenderSettings()
        {
            var renderSettings = Object.FindObjectOfType<RenderSettingsDef>();
            if (renderSettings == null)
            {
                Debug.LogWarning("[BATTLE] No render settings found during initialisation");
                return;
            }

            renderSettings.ApplyRenderSettings();
        }

        private static void ShowBattleUIPanel(BattleLogicContext context)
        {
            context.SetUiPanel(UIGamePanelManager.Instance.Show<UIBattlePanel>(false));
            Debug.Log("[BATTLE] Showing Battle UI");
        }

        private static AvatarListenerAdjustment CreateAvatarListener()
        {
            // Reuses an existing listener in the scene and creates one only if none is found.
            var listenerAdjustment = Object.FindObjectOfType<AvatarListenerAdjustment>() ?? AvatarListenerAdjustment.Create();
            var mainCameraObject = Camera.main.gameObject;
            if (mainCameraObject == null)
            {
                Debug.LogError("[BATTLE] Could not find a main battle camera");
                return listenerAdjustment;
            }

            var renderSettings = Object.FindObjectOfType<RenderSettingsDef>();
            if (renderSettings)
            {
                renderSettings.ApplyCameraSettings(mainCameraObject.GetComponent<Camera>());
            }

            // Keeps the listener following the main camera.
            listenerAdjustment.KeepAttachedToObject(mainCameraObject.transform);
            return listenerAdjustment;
        }
    }
}
