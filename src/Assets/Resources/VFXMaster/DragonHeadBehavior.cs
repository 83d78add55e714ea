/*
 * Fades the tint of a set of renderers after a delay. Awake stores each renderer's material in
 * myMaterialList. Because the loop overwrites tempColor each time, it ends up holding the
 * _TintColor of the last renderer. Once timer runs out, Update lowers that color's alpha by 5 per
 * second and writes it to every material, so all renderers share one color.
 */
using UnityEngine;

public class DragonHeadBehavior : MonoBehaviour {

    public float timer = 0.5f;
    public Material[] myMaterialList;
    public Renderer[] myRendererList;
    public Color tempColor;

    // Use this for initialization
    void Awake () {
	    myMaterialList = new Material[myRendererList.Length];
        for (int i = 0; i < myRendererList.Length; i++ )
        {
            myMaterialList[i] = myRendererList[i].material;
            myRendererList[i].material = myMaterialList[i];
            tempColor = myMaterialList[i].GetColor("_TintColor");
        }
	}
	
	// Update is called once per frame
	void Update () {
        timer -= Time.deltaTime;

        if ( timer <= 0 )
        {
            tempColor = new Color(tempColor.r, tempColor.g, tempColor.b, tempColor.a - 5f * Time.deltaTime);
            for (int i = 0; i < myRendererList.Length; i++)
            {
                myMaterialList[i].SetColor("_TintColor", tempColor);
            }
        }
	}
}
