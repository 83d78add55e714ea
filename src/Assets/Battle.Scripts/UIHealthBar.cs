/*
 * Drives one combatant's floating health bar. Initialise binds a combatant view and sets the level
 * text, class icon and tint, and for a named ally it sets a named sprite. After that, each frame
 * Update copies the charge values and the tweened health into the widgets and keeps the bar above
 * the avatar in NGUI screen space. Once the shown health is 0.1 or less and the real health is
 * zero, the object destroys itself 1.7 seconds later. Until Initialise is called, nothing updates.
 */
using UnityEngine;


public class UIHealthBar : MonoBehaviour {

	[Range(0f, 1f)]
	public float NormalizedValue = 1.0f;

	public UIWidget HealthBar;
	public UIScrollBar bar;

	public UILabel Name;
	public GameObject LevelGameObject;
	public UILabel LevelText;
	public GameObject ClassSprite;
	public UISprite[] ClassSpriteIcons;

	public BattleUIResultantController ResultantController;
	public BattleUIDamageNumbersController DamageNumbersController;

	[SerializeField] private float yOffset = 7.0f;

	private Battle.CombatantViewController combatant;
	public Battle.UIBattlePanel panel;

	private Transform trans;

	public BattleUICharging chargingController;

	#region Colors


	public readonly static Color32 Purple = new Color32(211, 107, 255, 255);
	public readonly static Color32 Green = new Color32(65, 183, 80, 255);


	#endregion
	
	void Awake()
	{
		trans = this.transform;
	}
	
	// Use this for initialization
	void Start () {
		bar = this.GetComponent<UIScrollBar>();
	}
	
	// Update is called once per frame
	void Update () {
		// All work is skipped until Initialise has supplied a combatant.
		if (!combatant) 
		{
			return;
		}

		chargingController.SetCharges(combatant.NpcCurrentChargeValue, combatant.NpcTotalChargeValue);
		NormalizedValue = combatant.TweenedHealthPercent;

		bar.barSize = NormalizedValue;

		if (combatant.Avatar != null)
		{
			trans.position = GameObjectUtil.WorldToNGUIScreen(combatant.Avatar.transform.position + Vector3.up * yOffset);
		}

		if(NormalizedValue <= 0.1 && combatant.HealthPercentage <= 0.0f )
		{
			Invoke("DelayDestroy", 1.7f);
		}
	}

	private void DelayDestroy ()
	{
		if (gameObject) 
		{
			Destroy(gameObject);
		}
	}

	public void Initialise(Battle.CombatantViewController c, bool isAlly = true, string combatantName = "")
	{
		combatant = c;

		if(c.CurrentLevel > 0)
		{
			LevelGameObject.SetActive(true);
			LevelText.text = "" + c.CurrentLevel;
		}
		else
		{
			LevelGameObject.SetActive(false);
		}

		if (c.CurrentProfession == StatsManager.Profession.None || c.CurrentProfession == StatsManager.Profession.Empty)
		{
			ClassSprite.SetActive(false);
		}
		else
		{
			// The profession maps to an icon slot by subtracting two, so the enum's values must
			// line up with the order of ClassSpriteIcons. Every icon is hidden first, so only the
			// matching one stays visible.
			int index = (int) c.CurrentProfession - 2;

			foreach (UISprite spr in ClassSpriteIcons)
			{
				spr.enabled = false;
			}

			ClassSpriteIcons[index].enabled = true;

			ClassSprite.SetActive(true);
			ClassSprite.SetActive(true);
		}

		HealthBar.color = isAlly ? Purple : Green;


		if (isAlly && !string.IsNullOrEmpty(combatantName) )
		{
			LevelGameObject.SetActive(isAlly);
			LevelText.text = "";

			UISprite sprite = LevelGameObject.GetComponent<UISprite>();

			if (sprite != null)
			{
				sprite.spriteName = "UI_QST_NPC_" + combatantName.Replace(" ", "") + "_Sprite";
			}
		}
	}
}
