/*
 * Starts a dialog through UIGamePanelManager, with the camera settings held in
 * CutsceneCameraSettings. The dialog text comes from TextOverride, which is wrapped in a one-node
 * Dialogue XML graph and loaded into an ExecutionGraph. The action finishes when no dialog was
 * started or when the started panel reports Finished.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    [System.Serializable]
    public class CutsceneCameraSettings
    {
        public Transform PositionTarget;
        public Transform LookAtTarget;

        public float FOVTarget = 60;
        public float TimeToSwitch;

        public iTween.EaseType EasingFunc = iTween.EaseType.easeInOutSine;

        public Vector3 PosOffset;
        public Vector3 RotOffset;

        public bool ShowHUDAfter = true;
        public bool UseCrossFade;
    };

    [System.Obsolete]
    [CutsceneItem("NPC", "CameraSettings", CutsceneItemGenre.GlobalItem)]
    public class ActionBeginDialog : Action
    {
        public CutsceneCameraSettings CamSettings;
        public string TextOverride = "";
        public float AutoCompleteTime;

        UIDialogPanel dialog = null;

        protected override void DoActionImpl(InteractionContext context)
        {
            // Nothing starts without a PositionTarget; dialog then stays null, so IsFinished is
            // true at once.
            if (CamSettings != null && CamSettings.PositionTarget)
            {
                XMLNode node = Xml.XMLNodeHandler
    							  .convert(
                  string.Format(
                    @"<exg name='example1' >
				  <node id='0' type='Dialogue'>
					<text> {0} </text>
				  </node> 
				</exg>", TextOverride));
    			
    			BeldaRel.ExecutionGraph graph = new BeldaRel.ExecutionGraph();
    			graph.FromXML( node );

                dialog = UIGamePanelManager.Instance.BeginDialog(CamSettings, graph, AutoCompleteTime);
            }
        }

        public override bool IsFinished
        {
            get
            {
                return dialog == null || dialog.Finished;
            }
        }
    }
}
