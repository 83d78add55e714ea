/*
 * The floating copy of an answer that follows the pointer while a node is dragged upward.
 * ShowAndLinkToAnswer links it to a node, copies that node's text and sprite, enables mouse
 * following and can play the scale-up tween. Hide blanks it, parks it off-screen and deactivates
 * it. Start clears the link, points mouse following at Overwatch's foreground camera when
 * available, and hides the copy.
 */
namespace ResistanceAcademy
{
    using UnityEngine;

    public class ItemHover : MonoBehaviour
    {
        [SerializeField]
        private UILabel label;

        [SerializeField]
        private UISprite sprite;

        [SerializeField]
        private TweenScale scaleTween;

        [SerializeField]
        private LockToMousePosition lockToMousePos;

        public AnswerNodeController LinkedNode { get; set; }

        /// <summary>
        /// Off-screen parking spot that Hide moves the object to.
        /// </summary>
        private Vector3 RestingPosition = new Vector3(-5000, -5000);

        void Start()
        {
            LinkedNode = null;
            if (lockToMousePos && Overwatch.instance != null)
            {
                lockToMousePos.uiCamera = Overwatch.instance.ForegroundCamera;
            }

            if (scaleTween)
            {
                scaleTween.enabled = false;
            }
            Hide();
        }

        public void Hide()
        {
            // Unlike ShowAndLinkToAnswer, Hide uses sprite, label and scaleTween without checks,
            // so all three must be assigned.
            sprite.spriteName = "";
            label.text = "";
            transform.position = RestingPosition;
            this.gameObject.SetActive(false);

            if (lockToMousePos)
            {
                lockToMousePos.enabled = false;
            }

            scaleTween.ResetToBeginning();
        }

        public void ShowAndLinkToAnswer(AnswerNodeController answer, bool scaleUp = false)
        {
            // A null answer leaves the hover exactly as it was.
            if (!answer)
            {
                return;
            }

            if (lockToMousePos)
            {
                lockToMousePos.enabled = true;
            }

            LinkedNode = answer;
            this.gameObject.SetActive(true);

            if (label)
            {
                label.text = answer.ReturnDetails();
            }

            if (sprite)
            {
                sprite.spriteName = LinkedNode.GetSprite();
            }

            if (scaleUp)
            {
                scaleTween.PlayForward();
            }
        }

        void OnDragEnd()
        {
            // Clears the link and rewinds the tween but leaves the hover visible; the answer
            // node's own drag end calls Hide.
            LinkedNode = null;
            scaleTween.ResetToBeginning();
        }
    }
}
