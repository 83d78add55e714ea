using UnityEngine;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;

// helper concerning opening/closing the chatbox tween and submitting chat inputs
public class UIChatController : MonoBehaviour {
    public UIInput chatInput;
    public TweenPosition tweenPos;
    /// <summary>
    /// Set after an empty submit so the next click skips reselecting the input once.
    /// </summary>
    bool clicked = false;

    public DrawWorldToGUI snap;

    void Start() {
        chatInput.isSelected = true;
    }

    void OnClick() {
        // Reselects the input only while the tween plays forward and no empty submit has just
        // happened.
        if(!clicked && tweenPos.direction == AnimationOrTween.Direction.Forward) {
            chatInput.isSelected = true;
        } else {
            clicked = false;
        }
    }

    // sends tween command to chatbox
    public void Toggle() {
        tweenPos.enabled = true;
        tweenPos.Toggle();
    }

    // sends message to server upon submit
    public void SendMessage() {
        // Unity's bool check also treats a destroyed input as missing.
        if(chatInput) {
            // if player submits an empty message
            if (chatInput.value == "") {
                // make sure chatbox does not close
                clicked = true;
                chatInput.isSelected = false;
                return;
            }

            // send chat message
            string message = chatInput.value;
            // The raw, untrimmed text goes to the server's CHAT_MESSAGE handler and is then
            // logged.
            SFSObject parameters = new SFSObject();
            parameters.PutUtfString("MESSAGE", message);
            GameCore.Instance.SmartFox.Send(new ExtensionRequest("CHAT_MESSAGE", parameters));

            Log.TrackEvent("Chat", new Plist { { "message", message } });

            // reset UIInput value
            chatInput.value = "";
        }
    }
}
