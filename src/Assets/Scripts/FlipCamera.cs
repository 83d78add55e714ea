/*
 * Renders a mirrored view from a camera placed cameraHeight below the player camera. Start waits
 * for the room's player camera, then copies its position and rotation with a fixed extra rotation
 * and parents itself to it. Before each cull, the projection is rebuilt with X negated.
 */
using System.Collections;
using UnityEngine;

public class FlipCamera : MonoBehaviour
{
	public Camera mainCamera;
	public float cameraHeight;

	private Camera camera;

	IEnumerator Start()
	{
		camera = GetComponent<Camera>();

		while (ExplorableRoomLogic.instance == null || ExplorableRoomLogic.instance.playerCamera == null)
		{
			yield return null;
		}

		mainCamera = ExplorableRoomLogic.instance.playerCamera.GetComponent<Camera>();
		transform.position = new Vector3(mainCamera.transform.position.x, 
										 mainCamera.transform.position.y - cameraHeight, 
										 mainCamera.transform.position.z);

		transform.rotation = mainCamera.transform.rotation;
		transform.rotation *= Quaternion.Euler(-90, 180, 0);

        transform.parent = mainCamera.transform;

		yield return null;
	}

    private void OnPreCull()
    {
        camera.ResetWorldToCameraMatrix();
        camera.ResetProjectionMatrix();
        camera.projectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1, 1, 1));
    }

    bool revertFogState;
	void OnPreRender()
	{
		// Negating X flips triangle winding, so backface handling is reversed for this render. Fog
		// is switched off and restored in OnPostRender.
		GL.SetRevertBackfacing(true);
        revertFogState = RenderSettings.fog;
        RenderSettings.fog = false;
	}

	void OnPostRender()
	{
		GL.SetRevertBackfacing(false);
        RenderSettings.fog = revertFogState;
	}
}
