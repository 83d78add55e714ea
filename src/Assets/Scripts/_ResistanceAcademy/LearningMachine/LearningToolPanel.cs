/*
 * Base panel for learning machine tools that sends analytics on show and hide. It sends a one-time
 * first-open event guarded by a PlayerPrefs flag, a session-start event on each Show, and a
 * session-end event carrying the seconds since the last Show. Subclasses override Tool to report
 * their own type.
 */
using Logger;
using UnityEngine;

namespace ResistanceAcademy
{
    public class LearningToolPanel : UIGamePanel
    {
        /// <summary>
        /// The tool's enum name is appended to form the flag key, for example the prefix followed
        /// by PostmansJournal.
        /// </summary>
        private const string ToolHasBeenOpenedFormat = "Analytics.RA.LearningMachineToolType.HasOpenedAny.";

        private float timeOpened;

        protected virtual ToolType Tool { get { return ToolType.BibleReader; } }

        public override void Show()
        {
            if (!HasEverOpenedTool(Tool)) {

                string eventName = "RALearningMachineToolFirstStart";
                Plist eventParams = new Plist();
                eventParams.Add("type", Tool);
                Log.TrackEvent(eventName, eventParams);
                Log.TrackGA("RA:LearningMachineTool:OpenEver:" + Tool);

                PlayerPrefs.SetInt(ToolHasBeenOpenedFormat + Tool, 1);
            }

            string eventNameOpen = "RALearningMachineToolStartSession";
            Plist eventParamsOpen = new Plist();
            eventParamsOpen.Add("type", Tool);
            Log.TrackEvent(eventNameOpen, eventParamsOpen);
            Log.TrackGA("RA:LearningMachineTool:Open:" + Tool);

            timeOpened = Time.realtimeSinceStartup;

            base.Show();
        }

        public override void Hide()
        {
            // Measured in unscaled real time, so timeScale changes don't alter the reported
            // session length.
            float timeElapsed = Time.realtimeSinceStartup - timeOpened;

            string eventName = "RALearningMachineToolEndSession";
            Plist eventParams = new Plist();
            eventParams.Add("type", Tool);
            eventParams.Add("length", timeElapsed);
            Log.TrackEvent(eventName, eventParams);
            Log.TrackGA("RA:LearningMachineTool:EndSession:" + Tool, timeElapsed);

            base.Hide();
        }

        public static bool HasEverOpenedTool(ToolType toolType)
        {
            return PlayerPrefs.GetInt(ToolHasBeenOpenedFormat + toolType, 0) != 0;
        }
    }
}
