/*
 * Shows the details of a map region the player pressed and lets them travel there. Region.OnPress
 * calls SendRegionDetails. This closes an open panel, or only closes it if the same destination is
 * pressed again, then places the panel near the icon within fixed limits and fills it from the
 * region. Hovering the warp button speeds up the linked icon's spin. Clicking it on a travelable
 * region starts a room transition unless a transition or user transaction is already running. The
 * map panel is hidden shortly afterwards. Closing leaves a disabled copy that plays a "Shrink"
 * animation.
 */
using UnityEngine;
using Transition;
using Requests;
using QuestSystem;

namespace Map
{
    public class WarpPanel : MonoBehaviour
    {

        public UISprite regionImage;
        public Vector3 offset;
        public CircularText circularText;
        public UILabel RegionDescription;
        public BoxCollider warpButtonCollider;

        private string spawnPoint;
        public string targetRoomID;

        public GameObject JumpingParticleSystem;
        public GameObject JumpingButtongGlow;
        public GameObject WarpSection;
        public GameObject UnknownAreaAnimation;

        void Start()
        {
            // The panel starts hidden and appears only through SendRegionDetails.
            gameObject.SetActive(false);
        }

        public bool _warpBeingHovered = false;
        public bool warpBeingHovered
        {
            get { return _warpBeingHovered; }
            set
            {
                _warpBeingHovered = value;
                if (currentlyLinkedRegion != null && currentlyLinkedRegion.travelIconSpin != null)
                {
                    if (value)
                    {
                        // The spin is set to 3 around z while the warp button is hovered and back
                        // to 1 otherwise, which is the same speed Populate sets.
                        currentlyLinkedRegion.travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 3));
                    }
                    else
                    {
                        currentlyLinkedRegion.travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 1));
                    }
                }

            }
        }

        Region _currentlyLinkedRegion;
        Region currentlyLinkedRegion
        {
            get { return _currentlyLinkedRegion; }
            set
            {
                // Stops the old region's icon before switching, so only the linked icon spins.
                if (_currentlyLinkedRegion != null && currentlyLinkedRegion.travelIconSpin)
                    currentlyLinkedRegion.travelIconSpin.SetRotationsPerSecond(Vector3.zero);
                _currentlyLinkedRegion = value;
            }
        }

        public void SendRegionDetails(Region region, Vector3 position)
        {
            if (gameObject.activeSelf)
            {
                // Compares warp keys, so any region with the same destination counts as the open
                // one.
                if (targetRoomID == region.warpLocationKey)
                {
                    Debug.Log("Player has clicked on the region which is currently open, closing");
                    CloseWarpPanel();
                    return;
                }
                CloseWarpPanel();
            }

            // Example: a target of (1.2, 0.5, 0) is clamped to (1.06, 0.34, 0); x has no lower
            // limit.
            gameObject.transform.position = KeepPanelWithinBounds(position + offset);
            gameObject.SetActive(true);
            Populate(region);

            if(region.imageKey.Equals("UI_MAP_PopArea_Unknown"))
            {
                UnknownAreaAnimation.SetActive(true);
            }
            else
            {
                UnknownAreaAnimation.SetActive(false);
            }
        }

        private Vector3 KeepPanelWithinBounds(Vector3 destination)
        {
            // Limits for the x axis
            if (destination.x > 1.06f)
                destination.x = 1.06f;

            // Limits for the y axis
            if(destination.y > 0.34f)
                destination.y = 0.34f;   

            if(destination.y < -0.58f)
                destination.y = -0.58f;

            return destination;
        }

        void Populate(Region region)
        {
            targetRoomID = region.warpLocationKey;
            spawnPoint = region.spawnPoint;
            circularText.BuildText(region.title);
            RegionDescription.text = region.description;
            regionImage.spriteName = region.imageKey;
            CanWarp(region.istravelable);
            // Assigned through the property, so the previously linked icon stops spinning.
            currentlyLinkedRegion = region;
            if (currentlyLinkedRegion.travelIconSpin != null)
                currentlyLinkedRegion.travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 1f));
        }

        public void CanWarp(bool canWarp)
        {
            WarpSection.SetActive(canWarp);

            if (canWarp)
            {
                // The Animator must define the "CanWarp" and "NoWarp" triggers.
                GetComponent<Animator>().SetTrigger("CanWarp");
            }
            else
            {
                GetComponent<Animator>().SetTrigger("NoWarp");
            }
        }

        public void OnClick()
        {
            if (gameObject.activeSelf)
            {
                AudioService.Instance.UI.PlayUIAudio("QuestPanelClick");
                // Closes the panel as the panel is being clicked upon.
                CloseWarpPanel();

                if (currentlyLinkedRegion != null)
                {
                    currentlyLinkedRegion.SetToStandingPosition();
                }
            }
        }

        public void WarpButtonClicked()
        {
            // Without a linked travelable region, clicking does nothing.
            if (_currentlyLinkedRegion != null && _currentlyLinkedRegion.istravelable)
            {
                AudioService.Instance.UI.PlayUIAudio("QuestPanelClick");
                JumpingParticleSystem.SetActive(true);
                JumpingButtongGlow.SetActive(true);
                AudioService.Instance.UI.PlayUIAudio("MapTravel");
                MakeTransition();
            }
        }

        public void CloseWarpPanel()
        {
            // The copy is made before this panel is deactivated, so it is taken from the visible
            // panel and shrinks away in its place.
            Clone();
            if (currentlyLinkedRegion)
                currentlyLinkedRegion.SetGlow(false);

            gameObject.SetActive(false);
            // Cleared so a closed panel holds no destination.
            targetRoomID = "";
            AudioService.Instance.UI.PlayUIAudio("MapLocationClose");
        }

        private void Clone()
        {
            var clone = NGUITools.AddChild(transform.parent.gameObject, gameObject);
            // The copy's script and collider are turned off, so it ignores input and cannot act as
            // a second panel.
            clone.GetComponent<WarpPanel>().enabled = false;
            clone.GetComponent<BoxCollider>().enabled = false;
            clone.gameObject.name = "Clone";
            clone.transform.position = transform.position;
            clone.GetComponent<Animator>().SetTrigger("Shrink");
        }

        public void Kill()
        {
            Destroy(gameObject);
        }

        public void MakeTransition()
        {
            Debug.Log("Attempting to change rooms: " + targetRoomID);
            Debug.Log("TargetRoomID: " + targetRoomID +  " Local User Name " + Singleton<GameCore>.Instance.Username + " targetSpawnName " + spawnPoint );
            // The transition data is built before the checks, even if no transition follows.
            var data = Singleton<GameCore>.Instance.GetExplorableRoomTransitionData(targetRoomID, spawnPoint);
            if (CanTransition())
            {
                TransitionManager.GoToExplorableRoom(data);
            }

            // The map window closes after 0.4 seconds whether or not the transition started.
            Invoke("CloseWindow", 0.4f);
        }

        private void CloseWindow()
        {
            UIGamePanelManager.Instance.Hide<UIMapPanel>();
            UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        }

        private bool CanTransition()
        {
            // Check that there's a player before trying to transition.
            if (Singleton<GameCore>.Instance.LocalUser == null)
                return false;

            if (TransitionManager.IsTransitioning)
                return false;

            // Only this blocking case shows the busy message to the player.
            if (RequestManager.Instance.UserTransactionStack.HasTransactionInProgress)
            {
                RequestManager.Instance.ShowBusyMessage(true);
                return false;
            }

            return true;
        }
    }
}
