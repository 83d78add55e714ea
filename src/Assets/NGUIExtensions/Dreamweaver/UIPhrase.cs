/*
 * Draws a speech bubble. SetPhrase writes the text into the child label, points the tail toward
 * the speaker and tints every child sprite. The label, typewriter and snap are looked up on first
 * use and then cached. The tail relies on the Snap component's camera, so it depends on
 * DrawWorldToGUI having found one.
 */
using UnityEngine;

public class UIPhrase : MonoBehaviour
{
    public UISprite tail;
    [SerializeField]
    UISprite border;
    public Vector2 defaultTailPos;
    public float defaultRotation;

    /// <summary>
    /// The label's original colour as an NGUI colour code. It is captured on the first SetPhrase if
    /// the label is not white. Empty means nothing was captured.
    /// </summary>
    string textColor = "";

    TypewriterEffect typewriter;
    UILabel label;
    DrawWorldToGUI snap;

    Transform tailTarget;

    public UISprite Border
    {
        get
        {
            return border;
        }
    }

    public bool IsReady
    {
        get
        {
            // True only when the label has no TypewriterEffect, or there is no label at all.
            return Typewriter == null;
        }
    }

    public TypewriterEffect Typewriter
    {
        get
        {
            if (Label == null)
                return null;
            if (typewriter == null)
            {
                typewriter = Label.gameObject.GetComponent<TypewriterEffect>();
            }
            return typewriter;
        }
    }
    public UILabel Label
    {
        get
        {
            if (label == null)
            {
                label = GetComponentInChildren<UILabel>();
            }
            return label;
        }
    }
    public DrawWorldToGUI Snap
    {
        get
        {
            if (snap == null)
            {
                snap = GetComponent<DrawWorldToGUI>();
            }
            return snap;
        }
    }

    public void SetPhrase(string phrase, Transform tailTarget, Color color)
    {
        if (Label.supportEncoding)
        {
            // The label is set to white once its colour is captured, so the embedded code alone
            // colours the text. An empty phrase gets no code.
            if (textColor == "")
            {
                if (Label.color != Color.white)
                {
                    textColor = NGUIText.EncodeColor(Label.color);
                    Label.color = Color.white;
                }
            }
            if (textColor != "" && phrase != "")
            {
                Label.text = string.Format("[{0}]" + phrase, textColor);
            }
            else
            {
                Label.text = phrase;
            }
        }
        else
        {
            Label.text = phrase;
        }
        this.tailTarget = tailTarget;
        UpdateTail();

        // Includes the tail and border, so the whole bubble takes the speaker's colour.
        UISprite[] sprites = transform.GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = color;
        }
    }

    public void ResetTailPosition()
    {
        tail.transform.localPosition = new Vector2(defaultTailPos.x, defaultTailPos.y);
        tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, defaultRotation));
    }

    /// <summary>
    /// The tail aims one world unit above tailTarget, or at Snap's target when there is none. If
    /// neither gives a screen position, the tail stays as it is. x is mirrored when the target is
    /// right of the tail's centre, and y when the target is at or above it. The tail then rotates
    /// toward the target.
    /// </summary>
    void UpdateTail()
    {
        if (tail != null)
        {
            Vector3 targetPos;
            if (tailTarget != null)
                targetPos = Snap.GetScreenPosOfTarget(tailTarget, Vector3.up);
            else if (!Snap.GetWorldTargetScreenPos(out targetPos))
                return;

            Vector3 myPos = UICamera.mainCamera.WorldToScreenPoint(tail.transform.position);

            Vector3 a = myPos - targetPos;
            a.x += tail.width/2;

            if (a.x < 0)
            {
                if (a.y <= 0)
                {
                    tail.transform.localPosition = new Vector2(-defaultTailPos.x, -defaultTailPos.y);
                }
                else
                {
                    tail.transform.localPosition = new Vector2(-defaultTailPos.x, defaultTailPos.y);
                }
            }
            else
            {
                if (a.y <= 0)
                {
                    tail.transform.localPosition = new Vector2(defaultTailPos.x, -defaultTailPos.y);
                }
                else
                {
                    tail.transform.localPosition = new Vector2(defaultTailPos.x, defaultTailPos.y);
                }
            }

            myPos = UICamera.mainCamera.WorldToScreenPoint(tail.transform.position);
            a = targetPos - myPos;

            // Vector2.Angle is unsigned (0–180), so the sign is flipped when the target is below.
            // a = (0,-10) gives -90.
            Vector3 rot = new Vector3(0, 0, Vector2.Angle(Vector2.right, a));
            if (a.y < 0)
            {
                rot.z = -Vector2.Angle(Vector2.right, a);
            }
            tail.transform.localRotation = Quaternion.Euler(rot);
        }
    }

    /// <summary>
    /// A click on a bubble that is still typing finishes the text at once. IsReady fills the cached
    /// typewriter field that End is called on.
    /// </summary>
    void OnClick()
    {
        if (!IsReady)
        {
            typewriter.End();
        }
    }
}
