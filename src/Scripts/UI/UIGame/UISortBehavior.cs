/*
 * Each LateUpdate puts every material on this renderer one render-queue slot before
 * widgetInFrontOfMe's draw call, so the widget draws over it; for example, queue 3000 gives 2999.
 */
using UnityEngine;


public class UISortBehavior : MonoBehaviour {
    
    public UIWidget widgetInFrontOfMe;
	
	[System.NonSerialized] private Renderer m_renderer;
	
	private void Awake() {
		m_renderer = GetComponent<Renderer>();
	}

	private void LateUpdate() {
        if (widgetInFrontOfMe != null && widgetInFrontOfMe.drawCall != null)
        {
            int renderQ = widgetInFrontOfMe.drawCall.renderQueue - 1;
            foreach (Material mat in m_renderer.materials)
    			mat.renderQueue = renderQ;
        }

	}
}
