/*
 * Runs a keyhole on the learning machine. While any inventory item is selected, its cogs spin with
 * a sound. Dropping or clicking a selected item onto it reads the item's chapter key, plays a
 * door, tween and steam sequence, and then asks LearningMachineController to load that chapter.
 * Reset plays the sequence backwards and hands the key icon to a drop icon that tweens back toward
 * the inventory. IconFinishedDrop then puts that drop icon back in place.
 */
using Item;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ResistanceAcademy
{
    public class LearningMachineKeyHole : MonoBehaviour
    {
        public LearningMachineController learningMachineController;

        public UITexture keyIcon;
        public UITexture keyIconDrop;

        public GameObject[] doorFrames;
        public TweenScale tweenCloseStagger;
        public TweenScale tweenResizeForHeader;

        public TweenPosition tweenToHeader;
        public TweenPosition tweenToInventory;

        public RotateObject[] spinnyCogs;
        public ParticleSystem[] steam;

        /// <summary>
        /// Set only after a chapter key's insert sequence has finished, and cleared at the end of
        /// RemoveKey. While it is set, further inserts are ignored.
        /// </summary>
        bool keyInserted = false;
        /// <summary>
        /// Tracks whether the cogs and cog sound are on, so Update only toggles them when the
        /// selection state changes rather than on every frame.
        /// </summary>
        bool spinning = false;

        const string keyInsertedSound = "SND_UI_RA_Unlocking";
        const string spinningSound = "SND_UI_RA_KeyholeCogTurn";
        const string removeKeySound = "SND_UI_RA_Unlocking-Close";

        void Start()
        {
            // Falls back to the nearest LearningMachineController on this object or a parent when
            // none is assigned.
            if (learningMachineController == null)
            {
                learningMachineController = gameObject.GetComponentInParent<LearningMachineController>();
            }
        }

        private void Update()
        {
            if (spinnyCogs != null)
            {
                if (InventoryPanelTouchManager.Instance.IsItemSelected && !spinning)
                {
                    spinning = true;
                    for (int i = 0; i < spinnyCogs.Length; i++)
                        spinnyCogs[i].enabled = true;
                    AudioService.Instance.SFX.PlaySound(spinningSound, transform, 1, 0, true);

                }
                else if (!InventoryPanelTouchManager.Instance.IsItemSelected && spinning)
                {
                    spinning = false;
                    for (int i = 0; i < spinnyCogs.Length; i++)
                        spinnyCogs[i].enabled = false;
                    AudioService.Instance.SFX.StopSoundOnTransform(spinningSound, transform);
                }
            }
        }

        /// <summary>
        /// NGUI drop handler that only acts for a dragged item. A click-selected item is handled by
        /// OnPress instead, so each selection mode has exactly one entry point.
        /// </summary>
        void OnDrop(GameObject go)
        {
            if (!InventoryPanelTouchManager.Instance.IsItemSelected)
                return;
            if (InventoryPanelTouchManager.Instance.SelectedByClick)
                return;

            StartCoroutine(KeyInserted(InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem.ItemKey));
        }

        void OnPress(bool isDown)
        {
            if (isDown)
            {
                if (!InventoryPanelTouchManager.Instance.IsItemSelected)
                    return;
                if (!InventoryPanelTouchManager.Instance.SelectedByClick)
                    return;

                StartCoroutine(KeyInserted(InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem.ItemKey));
            }
        }

        /// <summary>
        /// Does nothing while a chapter is loaded or a key is already in. The item is deselected
        /// first, which also stops the cogs on the next Update. Only items whose definition has a
        /// non-empty chpkey attribute start the sequence; any other item is just deselected and
        /// logged.
        /// </summary>
        IEnumerator KeyInserted(string key)
        {
            if (learningMachineController.IsChapterLoaded || keyInserted)
                yield break;

            InventoryPanelTouchManager.Instance.Deselect();
            
            string chapterKey = ItemManager.Instance.GetItemDefinition(key).details.GetAttribute("chpkey");

            if (!string.IsNullOrEmpty(chapterKey))
            {
                Debug.Log("Inserted chapter key: " + chapterKey);
                Bundles.BundleKey bundleKey = new Bundles.BundleKey(Bundles.BundleType.Item, key, "ICN");
                StartCoroutine(Bundles.BundleManager.Instance.DownloadAndSetUITexture(keyIcon, bundleKey));

                AudioService.Instance.SFX.PlaySound(keyInsertedSound, transform, 1, 0, true);

                // Steps through the door frames, showing frame i and hiding frame i-1 every 0.05s.
                // With 4 frames that is 3 steps, about 0.15s. RemoveKey steps back to frame 0.
                for (int i = 1; i < doorFrames.Length; i++)
                {
                    doorFrames[i - 1].SetActive(false);
                    doorFrames[i].SetActive(true);
                    yield return new WaitForSeconds(0.05f);
                }

                // The three tweens run one after another, each waited out by its own Duration:
                // stagger, then move to header, then resize.
                tweenCloseStagger.PlayForward();
                yield return new WaitForSeconds(tweenCloseStagger.Duration);

                tweenToHeader.PlayForward();
                yield return new WaitForSeconds(tweenToHeader.Duration);

                tweenResizeForHeader.PlayForward();
                yield return new WaitForSeconds(tweenResizeForHeader.Duration);

                for (int i = 0; i < steam.Length; i++)
                {
                    steam[i].Play();
                }

                // Delay learning machine loading so the steam animation can play.
                yield return new WaitForSeconds(0.5f);
                learningMachineController.LoadMachine(chapterKey);
                keyInserted = true;
            }
            else
                Debug.Log("ChapterKey is null");
        }

        public void Reset()
        {
            StartCoroutine(RemoveKey());
        }

        /// <summary>
        /// Plays the insert sequence backwards: the tweens are reversed in the opposite order, then
        /// the door frames are stepped from last to first.
        /// </summary>
        IEnumerator RemoveKey()
        {
            AudioService.Instance.SFX.PlaySound(removeKeySound, transform, 1, 0, true);

            tweenResizeForHeader.PlayReverse();
            yield return new WaitForSeconds(tweenResizeForHeader.Duration);

            tweenToHeader.PlayReverse();
            yield return new WaitForSeconds(tweenToHeader.Duration);

            tweenCloseStagger.PlayReverse();
            yield return new WaitForSeconds(tweenCloseStagger.Duration);

            for (int i = doorFrames.Length - 1; i > 0; i--)
            {
                doorFrames[i].SetActive(false);
                doorFrames[i - 1].SetActive(true);
                yield return new WaitForSeconds(0.05f);
            }

            // Moves the key texture to keyIconDrop and clears the slot icon, so tweenToInventory
            // can carry it away.
            keyIconDrop.mainTexture = keyIcon.mainTexture;
            keyIcon.mainTexture = null;
            tweenToInventory.PlayForward();
            keyInserted = false;
        }

        /// <summary>
        /// Clears the drop icon, returns it to its local origin and rewinds tweenToInventory, so
        /// the next RemoveKey plays it from the start.
        /// </summary>
        public void IconFinishedDrop()
        {
            keyIconDrop.mainTexture = null;
            keyIconDrop.transform.localPosition = Vector3.zero;
            tweenToInventory.ResetToBeginning();
        }
    }
}
