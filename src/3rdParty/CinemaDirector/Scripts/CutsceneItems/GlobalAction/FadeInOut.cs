/*
 * Drives a UI Image through a fade from clear to color and back to clear over the action's
 * Duration. Awake adds the Image if the object lacks one, Trigger and ReverseEnd show it
 * transparent, UpdateTime blends the color, and End, ReverseTrigger and Stop hide it. SetTime
 * handles scrubbing by showing the image only while time lies within the action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CinemaDirector
{
	/// <summary>
	/// A Global Action for fading in and out.
	/// </summary>
	[CutsceneItem("Transitions", "Fade In Out", CutsceneItemGenre.GlobalAction)]
	public class FadeInOut : CinemaGlobalAction
	{
		public Color color = Color.black;
		
		void Awake()
		{
			if (this.gameObject.GetComponent<Image>() == null)
			{
				this.gameObject.transform.position = Vector3.zero;
				this.gameObject.transform.localScale = new Vector3(100f, 100f, 100f);
				
				Image image = this.gameObject.AddComponent<Image>();
				image.enabled = false;
				// A blank texture sized to the screen gives the Image something to tint; it starts
				// disabled and clear so nothing shows before Trigger.
				image.sprite = Sprite.Create(new Texture2D(Screen.width, Screen.height), new Rect(0.0f, 0.0f, Screen.width, Screen.height), Vector2.zero);
				image.color = Color.clear;
			}
		}

		public override void Trigger()
		{
			Image image = this.gameObject.GetComponent<Image> ();
			if (image != null) {
				if (image.sprite == null) {
					image.sprite = Sprite.Create(new Texture2D(Screen.width, Screen.height), new Rect(0.0f, 0.0f, Screen.width, Screen.height), Vector2.zero);
				}
				
				image.enabled = true;
				image.color = Color.clear;
			}
		}

		public override void ReverseTrigger()
		{
			End ();
		}

		public override void UpdateTime (float time, float deltaTime)
		{
			// The first half fades in and the second half fades out; with Duration 2 and time 0.5
			// the blend is 0.5 toward color, and at time 1.5 it is 0.5 back toward clear.
			float halfDuration = Duration / 2;
            if (time < halfDuration)
            {
				FadeToColor(Color.clear, color, time / halfDuration);
			}
			else
			{
				FadeToColor(color, Color.clear, (time - halfDuration) / halfDuration);
			}
		}

		public override void SetTime (float time, float deltaTime)
		{
			Image image = this.gameObject.GetComponent<Image> ();
			if (image != null) {
				if (time >= 0 && time <= Duration)
				{
					image.enabled = true;
                    UpdateTime(time, deltaTime);
				}
				else if(image.enabled)
				{
					image.enabled = false;
				}
			}
		}

		public override void End ()
		{
			Image image = this.gameObject.GetComponent<Image> ();
			if (image != null) {
				image.enabled = false;
			}
		}

		public override void ReverseEnd ()
		{
			Image image = this.gameObject.GetComponent<Image> ();
			if (image != null) {
				image.enabled = true;
				image.color = Color.clear;
			}
		}

		public override void Stop ()
		{
			Image image = this.gameObject.GetComponent<Image> ();
			if (image != null) {
				image.enabled = false;
			}
		}

		private void FadeToColor(Color from, Color to, float transition)
		{
			Image image = this.gameObject.GetComponent<Image>();
			if (image != null)
			{
				image.color = Color.Lerp (from, to, transition);
			}
		}
	}
}
