/*
 * Animates a UISprite forever from Start by setting its sprite name to pretext followed by a frame
 * index, waiting delayBetweenLoops before each pass and delayBetweenFrames after each frame.
 */
using UnityEngine;
using System.Collections;

public class GIFLooper : MonoBehaviour 
{
	public UISprite image;
	public int numberOfImages;
	public string pretext = "string";
    public float delayBetweenLoops = 1f; 
    public float delayBetweenFrames = .15f;
    public bool useOrderOverride;
    public int[] orderOverride;
	
	private void Start()
	{
		StartCoroutine(PlayGif());
	}
	
	private IEnumerator PlayGif()
	{
        // The frame count is fixed when the coroutine starts; with pretext "frame" and
        // numberOfImages 3 the names are frame0, frame1, frame2, while an override of {2,0} shows
        // frame2 then frame0.
        int max = this.useOrderOverride ? this.orderOverride.Length : this.numberOfImages;
 		while(true)
		{
            yield return new WaitForSeconds(this.delayBetweenLoops);
			for(int i = 0; i < max; i++)
			{
			    int index = this.useOrderOverride ? this.orderOverride[i] : i;
                this.image.spriteName = (this.pretext + index);
                yield return new WaitForSeconds(this.delayBetweenFrames);
			}
		}
	}
}
