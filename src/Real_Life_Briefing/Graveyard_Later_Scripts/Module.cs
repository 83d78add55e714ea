/*
 * Binds the UI widgets of one page module (headline, copy, tip header, tip copy, a backing sprite
 * and an image texture) to a ModuleData record. Fill pushes a record into whichever widgets are
 * assigned, and ToData builds a new record from them. Both skip widgets that are not assigned, so
 * a round trip carries only the fields wired up on the object. The component also runs in edit
 * mode.
 */
using UnityEngine;




[ExecuteInEditMode]
public class Module : MonoBehaviour {
    public UILabel labelHeadline;
    public UILabel labelCopy;
    public UISprite textBacking;
    public GameObject TipGameObject;
    public UILabel labelTipHeader, labelTipCopy;
    [SerializeField]
    private UISprite TipHeaderBackingSprite, TipCopyBackingSprite;


    [SerializeField]
    UITexture imageTextureLink;
    /// <summary>
    /// Reads and writes through the linked UI texture. With no link, get returns null and set does
    /// nothing; a main texture that is not a Texture2D also reads as null.
    /// </summary>
    public Texture2D imageTexture
    {
        get
        {
            if (imageTextureLink != null)
            {
                return imageTextureLink.mainTexture as Texture2D;
            }

            return null;
        }
        set
        {
            if (imageTextureLink != null)
            {
                imageTextureLink.mainTexture = value;
            }
        }
    }


    [SerializeField]
    UISprite imageBorder;

    public void Fill(ModuleData data)
    {
        if (labelHeadline)
        {
            labelHeadline.text = data.Header;
        }
        if (labelCopy)
        {
            labelCopy.text = data.Copy;
        }
        if (labelTipHeader)
        {
            labelTipHeader.text = data.TipHeader;
        } if (labelTipCopy)
        {
            labelTipCopy.text = data.TipCopy;
        }
        // The tint is always passed on; the TintColor setter ignores it when no backing sprite is
        // assigned.
        TintColor = data.ColorTintBackground;
        // The picture is replaced only when the record carries one, so a record without a texture
        // keeps the current image.
        if (imageTextureLink && data.PictureTexture)
        {
            imageTexture = data.PictureTexture;
        }
    }

    public ModuleData ToData()
    {
        ModuleData data = new ModuleData();

        // With no backing sprite this stores white, the TintColor default.
        data.ColorTintBackground = TintColor;
        if (labelCopy)
        {
            Debug.Log(labelCopy.text); 
            data.Copy = labelCopy.text;
        }
        if (labelHeadline)
        {
            data.Header= labelHeadline.text;
        }
        if (imageTexture)
        {
            data.PictureTexture = imageTexture;
        }

        if (labelTipCopy)
        {
            data.TipCopy = labelTipCopy.text;
        }if (labelTipHeader)
        {
            data.TipHeader = labelTipHeader.text;
        }

        return data;
    }


    /// <summary>
    /// The module's tint is the colour of the text backing sprite, or white when no sprite is
    /// assigned.
    /// </summary>
    public Color TintColor
    {
        get
        {
            if (textBacking != null)
            {
                return textBacking.color;
            }

            return Color.white;
        }
        set
        {
            if (textBacking != null)
            {
                textBacking.color = value;
            }
        }
    }




    JournalZoomController zoomController;

    /// <summary>
    /// Resolved on first access by finding the scene object named "AnimatorObject" and caching its
    /// JournalZoomController for later calls.
    /// </summary>
    public JournalZoomController ZoomController
    {
        get
        {
            if (zoomController == null)
            {
                zoomController = GameObject.Find("AnimatorObject").GetComponent<JournalZoomController>();
            }
            return zoomController;
        }
    }


    /// <summary>
    /// Only renames the GameObject; for example, 3 gives "Module 3".
    /// </summary>
    public void SetModuleID(int i) {
        this.gameObject.name = "Module " + i; 
        
    }






}
