/*
 * Rebuilds a list of UIUserItem renderers from UserItem data. SetSource stores the list and, when
 * FilterCategory is set, narrows it to items whose category name equals that string. It then
 * destroys every tracked renderer and creates one child renderer per remaining item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Item;


public class UIUserItemListRenderer : MonoBehaviour
{
	public UIUserItem ItemRendererPrefab;
	public string FilterCategory;
	
	public List<UIUserItem> items { get; private set; }
	protected List<UserItem> Source;
	protected List<UserItem> FilteredSource;
	protected UITable table;
	protected UIGrid grid;

	void Start() 
	{
		table = GetComponent<UITable>();
		grid = GetComponent<UIGrid>();
		// Renderers already under this object are tracked, so the first rebuild destroys them as
		// well.
		items = GetComponentsInChildren<UIUserItem>().ToList();
	}

	public void ClearSource() 
	{
		SetSource(new List<UserItem>());
	}
	
	public void SetSource(UserItem item) 
	{
		SetSource(new List<UserItem> { item });
	}
	
	public void SetSource(List<UserItem> source)
	{
		Source = source;
		Filter();
		CreateItems();
	}
	
	
	
	private void Filter() 
	{
		if (string.IsNullOrEmpty(FilterCategory))
		{
			FilteredSource = Source;
			return;
		}
		
		if (Source != null)
		{
			FilteredSource = Source.Where(x => x.defn.category.ToString() == FilterCategory).ToList();
		}
	}

	private void ClearItems()
	{
		// This covers a rebuild that runs before Start has filled the list.
		if (items==null)
		{
			items = new List<UIUserItem>();
		}	

		foreach(var item in items) 
		{
			Destroy(item.gameObject);
		}
		items = new List<UIUserItem>();
	}
	
	private void CreateItems()
	{
		ClearItems();
		
		if (FilteredSource==null)
		{
			return;
		}
		
		foreach(var item in FilteredSource)
		{
			CreateElement(item);
		}
		
		// Only a UITable is told to reposition its children after a rebuild.
		if (table)
		{
			table.repositionNow = true;
		}
	}
	
	private void CreateElement(UserItem item)
	{
		// Each renderer is a fresh prefab instance parented under this object and recorded in
		// items so that the next rebuild can destroy it.
		UIUserItem userItemRenderer = Instantiate(ItemRendererPrefab);
		transform.AddChild(userItemRenderer.transform, true);
		userItemRenderer.SetItem(item, false, false, Requests.RequestType.UITextureBundleCritical, false);
		items.Add(userItemRenderer);
	}
}
