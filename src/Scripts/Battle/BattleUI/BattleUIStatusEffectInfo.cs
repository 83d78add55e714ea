/*
 * Floating panel that shows one status effect's title and description. Show fills it and plays an
 * attached Animation if there is one. Hide plays that animation in reverse before destroying the
 * object.
 */
using System.Collections;
using Battle;
using UnityEngine;

public class BattleUIStatusEffectInfo : MonoBehaviour
{
    public UISprite background;
    public UILabel title;
    public UILabel description;
    private Animation _animation;

    public void Show(string title, Color color, string description)
    {
        this.title.text = title.ToUpper();
        // The title is the effect colour moved 20% toward black. The background gets the same hue
        // with alpha 0.
        this.title.color = Color.Lerp(color, Color.black, .2f);
        color.a = 0f;
        background.color = color;
        this.description.text = description;
        // Cached here because Hide checks it. If Show never ran, Hide destroys the object
        // immediately.
        _animation = GetComponent<Animation>();
        if (_animation != null)
        {
            _animation.Play();
        }
    }

    public void Hide()
    {
        if (_animation != null)
        {
            _animation.Reverse();
            // Destruction waits one clip length so the reversed animation can finish.
            StartCoroutine(DelayDestroy(_animation.clip.length));
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator DelayDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);    
        
        Destroy(gameObject);
    }
}
