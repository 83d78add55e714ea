/*
 * Lays out ingredient slots across the owning widget and combines their availability into one
 * flag. Slots are placed by index, so PositionIngredents expects the list to hold at least count
 * slots.
 */
using UnityEngine;
using System.Collections.Generic;
using Item;

public class CraftingIngredentMasterController : MonoBehaviour {

	public UIWidget ingredentsArea;
	public PageTypeUtil.CraftingPageType PageType;

	public List<CraftingIngredentController> craftingIngredentControllers = new List<CraftingIngredentController>();
	public bool hasAllIngredents = true;

	private int numberOfIngredents;
	// Use this for initialization
	void Awake () 
	{
		ingredentsArea = GetComponent<UIWidget>();
	}

	public void SetPageType(PageTypeUtil.CraftingPageType pageType)
	{
		PageType = pageType;
	}

	public void PositionIngredents(int count)
	{
		numberOfIngredents = count;
		int w = ingredentsArea.width;
		int h = ingredentsArea.height;

		Vector3 pos;

		// Integer division, used only from four slots up: a width of 600 with 5 slots gives 100,
		// placing x at 100 through 500.
		int incrementalWidth = w/(count+1);

		for(int j=0; j<count; j++) {

			pos = craftingIngredentControllers[j].gameObject.transform.localPosition;

			// Even slots move down and odd ones up by 15 from their current position.
			if(j%2==0){
				pos.y-=15;
			} else {
				pos.y+=15;
			}

			if(count==1){
				pos.y = 0;
				pos.x = w/2;
			}else if(count <=2) {
				if(j==0){
					pos.x = (w/2) - 100;
				}else{
					pos.x = (w/2) + 100;
				}
			}else if(count == 3){
				if(j==0){
					pos.x = (w/2) - 190;
				}
				if(j==1){
					pos.x = (w/2) - 0;
				}
				if(j==2){
					pos.x = (w/2) + 190;
				}
			}else{
				pos.x = (j+1)*incrementalWidth;
			}				
			craftingIngredentControllers[j].gameObject.transform.localPosition = pos;
		}
	}
	
	public void AssessAvailabiltyOfIngredents()
	{
		hasAllIngredents = true;
		foreach(var itemCards in craftingIngredentControllers)
		{
			// &= does not short-circuit, so every slot is reassessed and recoloured; an empty list
			// leaves the flag true.
			hasAllIngredents &= itemCards.AssessAndShowAvailability();
		}
	}
}
