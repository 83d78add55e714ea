/*
 * Shows a short animated text popup for combat results. ShowResult queues status effect types
 * without duplicates, ProcessQueue starts the head of the queue when not Busy, SetupType sets
 * text, colours and direction, and the PlayEffect coroutine moves and then fades the popup. The
 * fade's finish calls OnFinished, which clears Busy, drops the head and starts the next entry, so
 * results play one after another. ShowWithoutSettingType replays the popup with its current text
 * and skips the queue.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using UnityEngine;

public class BattleUIResultantController : MonoBehaviour
{
    public enum TweenDirection { Up, Down, Left, Right }
    
    /// <summary>
    /// Gradient pairs for each result; Rage and HasRage both use the HasRage pair.
    /// </summary>
    private Color32 ArmourTop = new Color32(0x4d, 0x75, 0x99, 0xFF);
    private Color32 ArmourBottom = new Color32(0x73, 0xa6, 0xc9, 0xFF);

    private Color32 DodgeTop = new Color32(0xe7, 0x9d, 0x33, 0xFF);
    private Color32 DodgeBottom = new Color32(0xc5, 0xe7, 0xb8, 0xFF);

    private Color32 HasRageTop = new Color32(0xcc, 0x4d, 0x33, 0xFF);
    private Color32 HasRageBottom = new Color32(0xd8, 0x77, 0x64, 0xFF);

    private Color32 RevengeTop = new Color32(0x2E, 0x8B, 0x8D, 0xFF);
    private Color32 RevengeBottom = new Color32(0x3D, 0xB2, 0xB5, 0xFF);

    private Color32 UnleashTop = new Color32(0xF0, 0x19, 0x19, 0xFF);
    private Color32 UnleashBottom = new Color32(0xBE, 0x0F, 0x0F, 0xFF);

    private Color32 MissTop = new Color32(0xF1, 0x4F, 0x4B, 0xFF);
    private Color32 MissBottom = new Color32(0x65, 0x4A, 0x4b, 0xFF);

    private Color32 ShieldTop = new Color32(0xde, 0xde, 0xde, 0xFF);
    private Color32 ShieldBottom = new Color32(0xc7, 0xc7, 0xc7, 0xFF);

    private Color32 EmpoweredTop = new Color32(0x98, 0x6E, 0xC8, 0xFF);
    private Color32 EmpoweredBottom = new Color32(0xBD, 0x9A, 0xE1, 0xFF);

    public Transform transformStart;
	public UILabel resultText;
    public TweenAlpha alphaFade;
    public TweenPosition tweenPosition;

    public ParticleSystem particleSystem;

    public Spin spin;

    public TweenDirection tweenDirection;
    /// <summary>
    /// Set while a queued result plays, from its start until its fade finishes; while it is set,
    /// ProcessQueue only activates the object.
    /// </summary>
    public bool Busy;

    /// <summary>
    /// The head entry is the one on screen; it stays in the list until OnFinished or a rejected
    /// SetupType removes it.
    /// </summary>
    public List<StatusEffectType> Queue = new List<StatusEffectType>();
    private const float TWEEN_AMOUNT = 32f;
    /// <summary>
    /// Hidden at start; ProcessQueue and ShowWithoutSettingType switch it back on.
    /// </summary>
    public void Start()
    {
        gameObject.SetActive(false);
    }

    public void ShowResult(StatusEffectType type)
    {
        // A type that is already waiting or playing is not added again, so two Dodge results in
        // quick succession show once; the queue is processed either way.
        bool isAlreadyInQueue = false;
        foreach (var alreadyInQueue in Queue)
        {
            if (alreadyInQueue == type)
            {
                isAlreadyInQueue = true;
            }
        }

        if (!isAlreadyInQueue)
        {
            Queue.Add(type);
        }

        ProcessQueue(); // if it isn't busy process the queue, if it is we have added to the list so it will get processed after the current item
    }

    private void ProcessQueue()
    {
        // Activated before anything else so the coroutine can start, because Unity does not run
        // coroutines on an inactive object.
        gameObject.SetActive(true);
        if (!Busy && Queue.Count > 0)
        {
            Busy = true;
            StatusEffectType type = Queue[0];
            bool isValid = SetupType(type); // returns true if the result needs playing, check done for armour and wait

            if (isValid)
            {
                //we need to play default result
                StartCoroutine(PlayEffect());
            }
            else
            {
                // An unsupported type is dropped at once and the object was already hidden by
                // SetupType; the next entry only starts on a later ShowResult or OnFinished.
                Busy = false; //reset since there is nothing to wait for
                Queue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Bypasses the queue and Busy, but its fade still ends in OnFinished, which removes the head
    /// of the queue if there is one.
    /// </summary>
    public void ShowWithoutSettingType(TweenDirection direction)
    {
        tweenDirection = direction;
        gameObject.SetActive(true);
        StartCoroutine(PlayEffect());
    }
    
	private bool SetupType(StatusEffectType e)
	{
        // Armour, Dodge, HasRage and DefensiveBubble rise upward, and the other listed types slide
        // right; any unlisted type logs, hides the popup and returns false.
        bool isEffectValid = false;

        switch (e)
		{
			case StatusEffectType.Armour:
                resultText.text = "ARMOUR";
                particleSystem.startColor = ArmourTop;
                resultText.gradientTop = ArmourTop;
                resultText.gradientBottom = ArmourBottom;
                tweenDirection = TweenDirection.Up;
                isEffectValid = true;
                break;
            case StatusEffectType.Dodge:
                resultText.text = "DODGE";
                particleSystem.startColor = DodgeTop;
                resultText.gradientTop = DodgeTop;
                resultText.gradientBottom = DodgeBottom;
                tweenDirection = TweenDirection.Up;
                isEffectValid = true;
                break;
            case StatusEffectType.HasRage:
                resultText.text = "RAGE";
                particleSystem.startColor = HasRageTop;
                resultText.gradientTop = HasRageTop;
                resultText.gradientBottom = HasRageBottom;
                tweenDirection = TweenDirection.Up;
                isEffectValid = true;
                break;
            case StatusEffectType.DefensiveBubble:
                resultText.text = "SHIELD";
                particleSystem.startColor = ShieldTop;
                resultText.gradientTop = ShieldTop;
                resultText.gradientBottom = ShieldBottom;
                tweenDirection = TweenDirection.Up;
                isEffectValid = true;
                break;
            case StatusEffectType.Revenge:
                resultText.text = "WILL GET REVENGE";
                particleSystem.startColor = RevengeTop;
                resultText.gradientTop = RevengeTop;
                resultText.gradientBottom = RevengeBottom;
                tweenDirection = TweenDirection.Right;
                isEffectValid = true;
                break;
            case StatusEffectType.Rage:
                resultText.text = "ENRAGED";
                particleSystem.startColor = HasRageTop;
                resultText.gradientTop = HasRageTop;
                resultText.gradientBottom = HasRageBottom;
                tweenDirection = TweenDirection.Right;
                isEffectValid = true;
                break;
            case StatusEffectType.Unleash:
                resultText.text = "REVENGE";
                particleSystem.startColor = UnleashTop;
                resultText.gradientTop = UnleashTop;
                resultText.gradientBottom = UnleashBottom;
                tweenDirection = TweenDirection.Right;
                isEffectValid = true;
                break;
            case StatusEffectType.Empowered:
                resultText.text = "EMPOWERED";
                particleSystem.startColor = EmpoweredTop;
                resultText.gradientTop = EmpoweredTop;
                resultText.gradientBottom = EmpoweredBottom;
                tweenDirection = TweenDirection.Right;
                isEffectValid = true;
                break;
            default:
                Debug.Log("Undefined status effect result");
                gameObject.SetActive(false);
                break;
        }

        return isEffectValid;
	}

    /// <summary>
    /// The popup moves from transformStart toward the target at once, and the fade starts 0.3
    /// seconds later; both tweens are reset first so the same popup can replay from the beginning.
    /// </summary>
    private IEnumerator PlayEffect()
    {
        tweenPosition.from = transformStart.position;
        tweenPosition.to = GetTargetPos(tweenDirection, transformStart.position);

        spin.enabled = true;
        alphaFade.ResetToBeginning();
        tweenPosition.ResetToBeginning();
        tweenPosition.PlayForward();
        if (particleSystem != null)
        {
            particleSystem.Clear();
            particleSystem.Play();
        }
		
        yield return new WaitForSeconds(0.3f);

        alphaFade.PlayForward();
        // The true flag makes the handler one-shot, so each play fires OnFinished once instead of
        // piling up handlers.
        EventDelegate.Add(alphaFade.onFinished, OnFinished, true);
    }

    /// <summary>
    /// Vertical moves use TWEEN_AMOUNT and horizontal moves twice that: from (0,0,0), Up gives
    /// (0,32,0) and Right gives (64,0,0).
    /// </summary>
    private Vector3 GetTargetPos(TweenDirection direciton, Vector3 start)
    {
        switch (direciton)
        {
            case TweenDirection.Up:
                return start + new Vector3(0f, TWEEN_AMOUNT,0f);
            case TweenDirection.Down:
                return start + new Vector3(0f, -TWEEN_AMOUNT,0f);
            case TweenDirection.Left:
                return start + new Vector3(-(2 * TWEEN_AMOUNT), 0f,0f);
            case TweenDirection.Right:
                return start + new Vector3(2 * TWEEN_AMOUNT, 0f,0f);
            default:
                return start;
        }
    }
    
    public void OnFinished()
    {
        Busy = false;
        // The head is removed only if present, because a ShowWithoutSettingType play can finish
        // with an empty queue.
        if (Queue.Count > 0)
        {
            Queue.RemoveAt(0);
        }
        ProcessQueue();
    }
}
