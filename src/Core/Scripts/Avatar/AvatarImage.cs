using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Renders the local player's avatar to a PNG and uploads it each time the avatar download progress
/// event fires.
/// </summary>
public class AvatarImage : MonoBehaviour
{
    // Constants
    #region Constants
    /// <summary>
    /// The GameObject layer that the avatar objects are placed on when creating rendering
    /// so that we can only render the avatar and don't have a need to hide the world
    /// </summary>
    private int avatarLayer = 11;
    /// <summary>
    /// The width of the rendered image
    /// </summary>
    private int width = 512;
    /// <summary>
    /// The height of the rendered image
    /// </summary>
    private int height = 1024;
    /// <summary>
    /// The amount of depth that the generated render texture should have
    /// </summary>
    private int depth = 16;
    /// <summary>
    /// The rotation of the avatar object when rendering
    /// </summary>
    private float avatarRotation = -30;
    #endregion

    /// <summary>
    /// The last known avatar configuration of the local player
    /// </summary>
    private string lastConfig = string.Empty;
    /// <summary>
    /// The key under which the avatar configuration is stored in the player preferences
    /// </summary>
    private string configKey = string.Empty;

    // Class Icons
    #region Class Icons
    /// <summary>
    /// A prefab for badge that appears at the lower left corner of the avatar 
    /// image to let users know what class the avatar is.
    /// </summary>
    public GameObject avatarBadgePrefab;
    /// <summary>
    /// Icon that represents the player class of Mechanic.
    /// </summary>
    public Sprite iconMechanic;
    /// <summary>
    /// Icon that represents the player class of Scholar.
    /// </summary>
    public Sprite iconScholar;
    /// <summary>
    /// Icon that represents the player class of Soldier.
    /// </summary>
    public Sprite iconSoldier;
    /// <summary>
    /// Icon that represents the player class of Medic.
    /// </summary>
    public Sprite iconMedic;
    #endregion

    /// <summary>
    /// Upon loading, subscribe to the player objects avatar change event, which allows us to generate
    /// a new avatar image when the avatar is updated once the players avatar has been
    /// created on scene load
    /// </summary>
    /// <seealso cref="HandleAvatarDownloadChange(float)"/>
    private IEnumerator Start()
    {
        // Wait until our player is ready
        while (!ExplorableRoomLogic.instance.localPlayer)
            yield return null;

        // Subscribes only once localPlayer exists. OnDestroy removes the same handler.
        ExplorableRoomLogic.instance.localPlayer.avatar.OnPcDownloadProgressChange.Subscribe(HandleAvatarDownloadChange);
        // The key is per username, so different accounts on one device keep separate configs.
        configKey = string.Format("{0}_avconfig", Singleton<GameCore>.Instance.Username);
        if (PlayerPrefs.HasKey(configKey))
            lastConfig = PlayerPrefs.GetString(configKey);
    }

    /// <summary>
    /// Callback method used to update the avatar image after the
    /// avatar has changed and the new avatar has downloaded
    /// </summary>
    private void HandleAvatarDownloadChange(float progress)
    {
        // Runs on every progress change, so each call saves the config and starts a new render and
        // upload.
        lastConfig = ExplorableRoomLogic.instance.localPlayer.avatar.avatarConfig;
        PlayerPrefs.SetString(configKey, lastConfig);
        PlayerPrefs.Save();
        StartCoroutine(SaveImage());
    }

    /// <summary>
    /// Create a copy of the current avatar and move it out of the scene, add a render
    /// camera to the avatar, position it towards the avatar placing the face in the middle of
    /// the camera and save the rendered results.
    /// </summary>
    private IEnumerator SaveImage()
    {
        // Bugfix: Clone the Avatar and move it to an out of the way position Instead of Creating it. This is because of physics from the created avatar bothering the local avatar to fall through the ground.
        // However this still creates an avatar to faster but only moves it after the physcics calculations.
        yield return StartCoroutine(CloneAvatar(OnAvatarCloned));
    }

    /**
     * Create a copy of the current player's avatar and position it out of the way of the scene so that
     * when we get the player's avatar image it will not be overlapping other objects and will look correct.
     * 
     * Once the avatar is ready, the given callback is invoked with the created avatar object.
     */
    private IEnumerator CloneAvatar(Action<GameObject> result)
    {
        // Builds a separate object from lastConfig rather than touching the player's own avatar.
        GameObject newAvatar = new GameObject("AvatarToRender");

        var baseAvatar = newAvatar.AddComponent<BasePlayer>();
        baseAvatar.DisableLocomotion();
        baseAvatar.avatar = newAvatar.AddComponent<VisualAvatar>();
        baseAvatar.ChangeAvatar(lastConfig);

        // Wait for the avatar to be created
        yield return new WaitForEndOfFrame();

        // Move the avatar out of the way because it creates some physics things that move the player after a frame,
        // we don't want the avatar to effect the player
        newAvatar.transform.position = Vector3.one * 6000;
        // The root must stay unrotated. The camera is placed at local +Z with a world yaw of 180°,
        // and it only faces the avatar while the root has identity rotation.
        newAvatar.transform.rotation = Quaternion.identity;
        newAvatar.transform.localScale = Vector3.one;
        // The render camera's culling mask only sees avatarLayer, so the clone must be on it.
        newAvatar.SetLayerRecursively(avatarLayer);

        // The model is needed for the turn below, so wait until it exists.
        while (baseAvatar.avatar.characterAnim == null)
            yield return null;

        // Turns only the model, not the root, so the fixed camera sees the avatar at a -30° angle.
        baseAvatar.avatar.characterAnim.transform.rotation = Quaternion.Euler(0, avatarRotation, 0);
        result(newAvatar);
    }

    /// <summary>
    /// Render the cloned avatar with its class badge, upload the image and remove the clone
    /// </summary>
    private void OnAvatarCloned(GameObject av)
    {
        // Camera and badge must be in place before rendering. The clone is destroyed in the same
        // frame once the PNG bytes exist, and Upload only needs those bytes.
        var cam = AddRenderCamera(av);
        AddClassIcon(av);
        var avatarData = RenderAvatar(cam);
        StartCoroutine(Upload(avatarData));
        Destroy(av);
    }

    private Camera AddRenderCamera(GameObject av)
    {
        // Add a camera object to our avatar clone and make it face them while placing it so that their face is in the middle
        var camObj = new GameObject("Camera Object");
        camObj.transform.SetParent(av.transform);
        var cam = camObj.AddComponent<Camera>();
        // 1.65 in front and 1.42 up. Combined with a 20° downward tilt and the 180° turn, this
        // frames the face.
        camObj.transform.localPosition = Vector3.forward * 1.65f;
        camObj.transform.localPosition += Vector3.up * 1.42f;
        camObj.transform.rotation = Quaternion.Euler(new Vector3(20f, 180f, 0));
        camObj.gameObject.SetLayerRecursively(avatarLayer);
        cam.depth = -100;               // Avatar should be the only thing to render, ensure it is before everything else
        // A mask of 1 shifted by the layer number, so layer 11 gives 2048 and only that layer is
        // drawn.
        cam.cullingMask = 1 << avatarLayer;      // Only render things on the avatar layer
        cam.clearFlags = CameraClearFlags.SolidColor;
        // Zero alpha, so the PNG is transparent around the avatar.
        cam.backgroundColor = new Color(0, 0, 0, 0);

        return cam;
    }

    private void AddClassIcon(GameObject av)
    {
        // Don't show icons for players without a profession
        if (StatsManager.Instance.CurrentProfression == StatsManager.Profession.None)
            return;

        // Add the professions badge to the bottom left corner of the image
        var badge = GameObject.Instantiate(avatarBadgePrefab);
        badge.transform.SetParent(av.transform);
        // Local to the clone root, in front of the body so it appears in the camera's lower left.
        badge.transform.localPosition = new Vector3(-0.128f, 1.373f, .27339f);
        badge.transform.rotation = Quaternion.Euler(new Vector3(340f, 0, 0f));
        badge.transform.localScale = new Vector3(.13f, .13f, .13f);
        badge.gameObject.SetLayerRecursively(avatarLayer);

        // Set the correct image based on their current profession
        var image = badge.transform.GetChild(0).GetComponent<SpriteRenderer>();
        switch (StatsManager.Instance.CurrentProfression)
        {
            case StatsManager.Profession.Soldier:
                image.sprite = iconSoldier;
                break;
            case StatsManager.Profession.Mechanic:
                image.sprite = iconMechanic;
                break;
            case StatsManager.Profession.Medic:
                image.sprite = iconMedic;
                break;
            case StatsManager.Profession.Scholar:
                image.sprite = iconScholar;
                break;
        }
    }

    private byte[] RenderAvatar(Camera avCam)
    {
        // Bugfix: Create a texture and render to it instead of directly to the camera. Fixes a previous issue where the image would be
        // upside-down.
        var avatarRenderTex = new RenderTexture(width, height, depth, RenderTextureFormat.ARGB32);
        // Same size and format as the render texture, so ReadPixels copies all 512x1024 pixels one
        // to one.
        var avatarTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        avatarRenderTex.Create();
        avCam.targetTexture = avatarRenderTex;
        avCam.Render();
        // ReadPixels reads from the active render texture, so it is set just before and cleared
        // right after.
        RenderTexture.active = avatarRenderTex;
        avatarTex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        avatarTex.Apply();
        RenderTexture.active = null;
        avCam.targetTexture = null;
        // Frees the GPU texture now rather than leaving it until scene unload.
        avatarRenderTex.Release();
        Destroy(avatarRenderTex);

        // Encode it to PNG
        var avatarData = avatarTex.EncodeToPNG();
        // The CPU texture is destroyed only after its PNG bytes are taken.
        Destroy(avatarTex);
        return avatarData;
    }

    private void SaveLocalCopy(byte[] avatarData)
    {
        // A single file in the temporary cache, replaced on each call.
        string path = Path.Combine(Application.temporaryCachePath, "avatar.png");
        if (File.Exists(path))
            File.Delete(path);

        Debug.Log(string.Format("[AVATARIMAGE] {0}", Path.GetFullPath(path)));
        File.WriteAllBytes(path, avatarData);
    }

    private IEnumerator Upload(byte[] fileData)
    {
        var avatarForm = new WWWForm();
        avatarForm.AddBinaryData("file", fileData);
        // The form's headers carry its content type. Authorization is added to the same dictionary
        // before the request is built.
        var headers = avatarForm.headers;
        var data = avatarForm.data;
        // The session value comes from the SmartFox user variable "session" of the current user.
        headers["Authorization"] = Singleton<GameCore>.Instance.SmartFox.MySelf.GetVariable("session").GetStringValue();
        var url = string.Format("{0}/user/avatar-image", Singleton<GameCore>.Instance.gameVersion.aetherlightApiUrl);
        var uploader = new WWW(url, data, headers);
        // Yielding the WWW waits until it completes. error is null on success.
        yield return uploader;
        if (uploader.error != null)
            Debug.Log(string.Format("[AVATARIMAGE] {0}", uploader.error));
        else
            Debug.Log("[AVATARIMAGE] Finished uploading avatar");
    }

    /// <summary>
    /// Remove the avatar image callback event listener and stop listening for changes
    /// to the avatar once this object is destroyed
    /// </summary>
    private void OnDestroy()
    {
        // Unsubscribe from player events when destroying this object just in case the event memory isn't cleaned up for some reason to free up resources
        if (ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.localPlayer != null)
            ExplorableRoomLogic.instance.localPlayer.avatar.OnPcDownloadProgressChange.Unsubscribe(HandleAvatarDownloadChange);
    }
}
