/*
 * Sizes the play area from the camera and the parent UIRoot, then builds the edges of that area.
 * It places wall colliders on the left, right and roof edges and fits the two spring doors to the
 * width left between them. CalculateScreenWidthAndHeight must run before the colliders are built,
 * because the collider and door sizes read the screenWidth and screenHeight it fills in. The same
 * step also switches the wide-screen background on or off from the aspect ratio.
 */
using System.Collections;
using UnityEngine;

public class EstablishViewingFrustrum : MonoBehaviour
{
    private bool createWithSpringDoors = true;

    public Camera cam;
    private Rect screenFrustrum;
    public GameObject ConstructionPointLeft;
    public GameObject ConstructionPointRight;
    public GameObject ConstructionPointBottom;
    public GameObject ConstructionPointRoof;

    public GameObject LeftSpringDoor;
    public GameObject RightSpringDoor;
    public UISprite LeftSpringDoorSprite;
    public UISprite RightSpringDoorSprite;
    public GameObject WideScreenBGImages;

    public int screenWidth;
    public int screenHeight;
    float HeightOfSwingBridgeElement = 89;
    float objectWidth = 300;
    public PhysicsMaterial2D wallMaterial;

    public LayerMask WallLayer;
    public FictionEngineSpinButton SpinButtonClass;

    public GameObject springDoorObject;

    void Start()
    {
        cam = GetComponentInParent<Camera>();
        // This call also toggles the wide-screen background, so the background choice is settled
        // before any collider exists.
        CalculateScreenWidthAndHeight();
        CreateCollidersOnEdgeOfScreen(); // founded on ScreenWidth
    }

    private void CreateCollidersOnEdgeOfScreen()
    {
        // Viewport corners map to world x and y at the camera's screen edges, and each
        // construction point is snapped to one of them.
        float leftX = cam.ViewportToWorldPoint(new Vector3(0, 0, 0)).x;
        float rightX = cam.ViewportToWorldPoint(new Vector3(1, 0, 0)).x;
        float topY = cam.ViewportToWorldPoint(new Vector3(0, 1, 0)).y;
        float bottomY = cam.ViewportToWorldPoint(new Vector3(0, 0, 0)).y;

        BoxCollider2D Bc2dLeft = ConstructionPointLeft.AddComponent<BoxCollider2D>();

        ConstructionPointLeft.transform.SetXPos(leftX);
        // The side walls stop HeightOfSwingBridgeElement short of the full height. For example, a
        // screenHeight of 768 gives a wall 679 tall, and the offset raises it by 89 so that the
        // bottom strip stays open for the doors.
        Bc2dLeft.size = new Vector2(objectWidth, screenHeight - HeightOfSwingBridgeElement);
        // Moving the offset by -300 + 100 = -200 pushes most of the 300-wide wall off screen to
        // the left, leaving a 100-unit lip inside the edge. The right wall mirrors this with +200.
        Bc2dLeft.offset = new Vector2(Bc2dLeft.offset.x - objectWidth + 100, Bc2dLeft.offset.y + HeightOfSwingBridgeElement);

        Bc2dLeft.sharedMaterial = wallMaterial;

        BoxCollider2D Bc2dRight = ConstructionPointRight.AddComponent<BoxCollider2D>();
        ConstructionPointRight.transform.SetXPos(rightX);
        Bc2dRight.size = new Vector2(objectWidth, screenHeight - HeightOfSwingBridgeElement);
        Bc2dRight.offset = new Vector2(Bc2dRight.offset.x + objectWidth - 100, Bc2dRight.offset.y + HeightOfSwingBridgeElement);

        Bc2dRight.sharedMaterial = wallMaterial;

        BoxCollider2D Bc2dRoof = ConstructionPointRoof.AddComponent<BoxCollider2D>();
        ConstructionPointRoof.transform.SetYPos(topY);
        // The roof spans the full computed screenWidth. Its offset is raised by 200 so that the
        // collider sits mostly above the top edge.
        Bc2dRoof.size = new Vector2(screenWidth, objectWidth);
        Bc2dRoof.offset = new Vector2(Bc2dRoof.offset.x, Bc2dRoof.offset.y + objectWidth - 100);

        Bc2dRoof.sharedMaterial = wallMaterial;

        SetSizeOfSpringDoor(LeftSpringDoor, LeftSpringDoorSprite, true);
        // The parent of each door is the object that gets moved, so the door keeps its local
        // placement under that parent.
        SetPositionOfSpringDoor(LeftSpringDoor.gameObject.transform.parent.gameObject, true);

        SetSizeOfSpringDoor(RightSpringDoor, RightSpringDoorSprite, false);
        SetPositionOfSpringDoor(RightSpringDoor.gameObject.transform.parent.gameObject, false);

        // The bottom edge gets no collider here. It is only moved to the bottom of the viewport
        // and renamed.
        ConstructionPointBottom.transform.SetYPos(bottomY);
        ConstructionPointBottom.name = "Bottom Edge";
    }

    private void SetPositionOfSpringDoor(GameObject g, bool left)
    {
        if (left)
        {
            // A viewport y of 0.04 puts the door 4% of the screen up from the bottom. The local x
            // is then nudged 2.5 inward, to the right for the left door and to the left for the
            // right door.
            g.transform.position = cam.ViewportToWorldPoint(new Vector3(0, .04f, 0));
            g.transform.localPosition = new Vector3(g.transform.localPosition.x+2.5f, g.transform.localPosition.y, g.transform.localPosition.z);
        }
        else
        {
            g.transform.position = cam.ViewportToWorldPoint(new Vector3(1, .04f, 0));
            g.transform.localPosition = new Vector3(g.transform.localPosition.x-2.5f, g.transform.localPosition.y, g.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Set up the spring doors, initial frame position. getting the sprite of the bridge & also of the sprite of the line that goes across it.
    /// So the bridge itself is uniform - and the line is scalable; So the bridge just looks like it is expanding and contracting - basically illusory
    /// edit: actually this isn't true - the line that "scales" is a second collider which is placed infront of the bridge when the scene is zero'd.
    /// </summary>

    private void SetSizeOfSpringDoor(GameObject door, UISprite sprite, bool left)
    {
        // The width is computed in integer arithmetic before it is assigned. With a screenWidth of
        // 1366, each door is (1366 - 506) / 2 = 430 wide.
        sprite.width = (screenWidth - 506) / 2;
        BoxCollider2D bc2dDoor = door.GetComponent<BoxCollider2D>();
        float size = (screenWidth - 506) / 2;
        bc2dDoor.size = new Vector2(size, 300);
        // An offset of minus half the size puts the collider's right end on the door's pivot. For
        // a size of 430, the offset x is -215.
        bc2dDoor.offset = new Vector2(Vector2.left.x * (size / 2), bc2dDoor.offset.y);
    }

    /// <summary>
    /// After a few seconds lock the spring doors so that windows that the mouse over lock to the screen don't spin the bridge
    /// </summary>
    IEnumerator LockDoors(Rigidbody2D door)
    {
        // Once the rigidbody is kinematic, physics forces no longer move it.
        yield return new WaitForSeconds(2.5f);
        door.isKinematic = true;
    }

    private void CalculateScreenWidthAndHeight()
    {
        UIRoot gameObjectBoss = (UIRoot)base.gameObject.GetComponentInParent(typeof(UIRoot));
        // This local value shadows the field until it is copied across further down.
        int screenHeight = gameObjectBoss.manualHeight;
        Vector3 leftScreenPosition = cam.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 rightScreenPosition = cam.ViewportToWorldPoint(new Vector3(1, 0, 0));
        // Adding the absolute x values of the two edges gives the visible width only when the
        // camera's view straddles x = 0. Dividing by the UIRoot scale turns world units back into
        // UI units. For example, edges at -1.8 and 1.8 with a scale of 0.0026 give about 1384.
        float screenHeightInterval = (Mathf.Abs(leftScreenPosition.x) + Mathf.Abs(rightScreenPosition.x));
        screenHeightInterval /= gameObjectBoss.transform.localScale.x;
        screenWidth = (int)screenHeightInterval;
        this.screenHeight = screenHeight;

        SwitchOnBackground();
    }

    private void SwitchOnBackground()
    {
        // The float cast keeps the ratio from being truncated. For example, 1366 by 768 is about
        // 1.78, which turns the wide backgrounds on, while 1024 by 768 is about 1.33, which turns
        // them off.
        if ((float)screenWidth / screenHeight > 1.4f)
        {
            WideScreenBGImages.SetActive(true);
        }
        else
        {
            WideScreenBGImages.SetActive(false);
        }
    }
}
