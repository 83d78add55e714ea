// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot, UIAnchor): they keep their state and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public abstract float alpha { get; set; }

    // The nearest rectangle above this one.
    public UIRect parent => transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent) : null;

    public Camera anchorCamera => NGUITools.FindCameraForLayer(gameObject.layer);
}

// Stands in for NGUI's draw call; nothing draws, so widgets never get one.
public class UIDrawCall
{
    public int renderQueue;
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;
    public int width = 100;
    public int height = 100;
    public int depth;
    [NonSerialized] public UIDrawCall drawCall;

    public override float alpha { get { return color.a; } set { color.a = value; } }
    public Vector2 localSize => new Vector2(width, height);
    public virtual int minWidth => 2;
    public UIPanel panel => NGUITools.FindInParents<UIPanel>(gameObject);

    // Rectangle of the widget in its own space (x, y = bottom-left corner).
    public Rect localRect
    {
        get
        {
            var po = NGUIMath.GetPivotOffset(pivot);
            return new Rect(-po.x * width, -po.y * height, width, height);
        }
    }

    public virtual void MarkAsChanged() { }
    public void SetDirty() { }

    public void ResizeCollider()
    {
        var box = GetComponent<BoxCollider>();
        if (box == null) return;
        var r = localRect;
        box.center = new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, box.center.z);
        box.size = new Vector3(r.width, r.height, box.size.z);
    }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    public string text = "";
    public int fontSize = 16;
    public Overflow overflowMethod = Overflow.ShrinkContent;
    public bool supportEncoding = true;
    public int maxLineCount;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public bool multiLine { get { return maxLineCount != 1; } set { maxLineCount = value ? 0 : 1; } }
}

// Stand-in for NGUI's sprite data: a named rectangle of an atlas.
[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int width, height;
}

// Stand-in for NGUI's UIAtlas: a list of sprites looked up by name (the art itself is absent).
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    public UISpriteData GetSprite(string name) => spriteList.Find(s => s.name == name);
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
    [SerializeField] float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

    // The atlas entry for the current sprite; without an atlas (no art) a blank sprite of the widget's size.
    public UISpriteData GetAtlasSprite()
    {
        if (string.IsNullOrEmpty(spriteName)) return null;
        if (atlas != null) return atlas.GetSprite(spriteName);
        return new UISpriteData { name = spriteName, width = width, height = height };
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Material material;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public float width => baseClipRegion.z;
    public float height => baseClipRegion.w;
    public Vector4 finalClipRegion => new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);

    public void Refresh() { }
    public void SetDirty() { }
    public void RebuildAllDrawCalls() { }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    // The UI is laid out in pixels of manualHeight: the root scales it into its camera's view, two units high.
    void Awake() { transform.localScale = Vector3.one * (2f / manualHeight); }
}

public class UIAnchor : MonoBehaviour
{
    public GameObject container;
}
