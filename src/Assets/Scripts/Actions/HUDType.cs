/*
 * Lists three HUD kinds, with implicit values 0 through 2.
 */
namespace InteractionSystem.Actions
{
	public enum HUDType
	{
		Overworld,
		Battle,
		Crafting
	}
}
