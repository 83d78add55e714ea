using Item;
using UnityEngine;

// The wardrobe's dyeing: spraying a dye pack over a worn clothing slot shows the colour on the wardrobe
// avatar and fills dye points (faster while the pointer moves); full points dye the item (its details
// keep the colours) and the avatars and use up one dye pack. Stopping before that puts the old colours back.
public class WardrobePointsManager : MonoBehaviour
{
	public WardrobeManagerPanel Manager;
	public float pointsPerSecond = 0.5f;
	public float pointsToDye = 1f;

	public bool lockDyeProcess;
	public float dyePoints;

	private VisualAvatar.AttachmentSlot mSlot;
	private Color mPrimary, mSecondary;
	private UserItem mDyePack;
	private float mMultiplier;
	private float mLinkedUntil = -1f;

	void Awake()
	{
		if (Manager == null) Manager = GetComponentInParent<WardrobeManagerPanel>();
	}

	public void StartSpraying(VisualAvatar.AttachmentSlot slot, Color primary, Color secondary, UserItem dyePack, bool restart)
	{
		if (WornItem(slot) == null) return;

		if (restart || !lockDyeProcess || slot != mSlot || dyePack != mDyePack)
		{
			if (lockDyeProcess) Manager.ResetColor();
			mSlot = slot;
			mPrimary = primary;
			mSecondary = secondary;
			mDyePack = dyePack;
			dyePoints = 0f;
			lockDyeProcess = true;
			Manager.WardrobeAvatar.SetColorOfAvatarMaterial(slot, null, primary, secondary);
		}
		Link();
	}

	public bool TryReestablishingLinkWithSprayCan(VisualAvatar.AttachmentSlot slot)
	{
		if (!lockDyeProcess || slot != mSlot) return false;
		Link();
		return true;
	}

	public void SetMultipler(float magnitude)
	{
		mMultiplier = magnitude;
	}

	public void SwitchOffDyeTime()
	{
		if (lockDyeProcess) Manager.ResetColor();
		StopDyeing();
	}

	void Update()
	{
		if (!lockDyeProcess) return;
		if (Time.time > mLinkedUntil)
		{
			Manager.SprayCan.spraying = false;
			return;
		}

		dyePoints += Time.deltaTime * pointsPerSecond * (1f + mMultiplier * 100f);
		if (dyePoints >= pointsToDye)
		{
			Manager.ItemDyed(mSlot, Manager.WardrobeAvatar.ReturnRenderer(mSlot), mPrimary, mSecondary);
			if (mDyePack != null) ItemManager.Instance.AddItem(mDyePack.ItemKey, -1);
			StopDyeing();
		}
	}

	private void Link()
	{
		mLinkedUntil = Time.time + 0.1f;
		Manager.SprayCan.SetState(true, true);
	}

	private void StopDyeing()
	{
		lockDyeProcess = false;
		dyePoints = 0f;
		mDyePack = null;
		Manager.SprayCan.SetState(false, false);
	}

	private UserItem WornItem(VisualAvatar.AttachmentSlot slot)
	{
		switch (slot)
		{
			case VisualAvatar.AttachmentSlot.Hat: return Manager.currentlyEquippedHat;
			case VisualAvatar.AttachmentSlot.Mask: return Manager.currentlyEquippedMask;
			case VisualAvatar.AttachmentSlot.Body: return Manager.currentlyEquippedBody;
			default: return null;
		}
	}
}
