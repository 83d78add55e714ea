// Stand-in for the ScreenWipe script (camera cross-fades): draws nothing; CrossFadePro switches from one camera
// to the other over the given time (the new camera's object is active from the start, the old one's is
// deactivated at the end).
using System.Collections;
using UnityEngine;

public class ScreenWipe : MonoBehaviour
{
    private static ScreenWipe instance;

    public static ScreenWipe use
    {
        get
        {
            if (!instance) instance = FindObjectOfType<ScreenWipe>();
            if (!instance) instance = new GameObject("ScreenWipe").AddComponent<ScreenWipe>();
            return instance;
        }
    }

    // 0..1 while a cross-fade runs.
    public float Progress { get; private set; }

    private void Awake()
    {
        if (!instance) instance = this;
    }

    public IEnumerator CrossFadePro(Camera cam1, Camera cam2, float time)
    {
        if (cam2) cam2.gameObject.SetActive(true);
        float elapsed = 0f;
        Progress = 0f;
        while (elapsed < time)
        {
            yield return null;
            elapsed += Time.deltaTime;
            Progress = Mathf.Clamp01(elapsed / time);
        }
        Progress = 1f;
        if (cam1 && cam1 != cam2) cam1.gameObject.SetActive(false);
    }
}
