/*
 * Drives a quit-confirmation animator: a press fires "confirm", CancelQuit fires "cancel", and
 * QuitGame asks the core to quit.
 */
using UnityEngine;

public class LogoutScript : MonoBehaviour
{
    public Animator quitAnim;

    /// <summary>
    /// The release call also arrives here with false, so only the press opens the confirmation.
    /// </summary>
    void OnPress(bool isPressed)
    {
        if (isPressed)
            this.AskForQuitConfirmation();
    }

    public void AskForQuitConfirmation()
    {
        this.quitAnim.SetTrigger("confirm");
    }

    public void CancelQuit()
    {
        this.quitAnim.SetTrigger("cancel");
    }

    public void QuitGame()
    {
        Debug.Log("Quit game");

        Singleton<GameCore>.Instance.Quit(true);
    }
}
