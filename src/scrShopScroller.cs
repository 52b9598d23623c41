/*
 * Pages a fixed list of shop items through the slots in locations. page selects which run of items
 * sits in the slots, the other items are parked at (0,-20,0), and the forward and backward buttons
 * hide at the ends.
 */
using UnityEngine;

public class scrShopScroller : MonoBehaviour
{
	public GameObject[] items;
	public Transform[]	locations;
	public UIButton	buttonForward;
	public UIButton	buttonBackward;
	
	protected int page;
	protected int itemsPerPage;
	
	
	// Use this for initialization
	private void Start ()
	{
		itemsPerPage = locations.Length;
		buttonForward.Hide( items.Length <= itemsPerPage );
		buttonBackward.Hide( true );
		PositionItems();
	}
	
	public void ScrollForward()
	{
		page++;
		// Forward hides once this page reaches the last item. With 7 items and 3 slots, page 1
		// keeps it shown (7 > 6) and page 2 hides it (7 > 9 is false).
		buttonForward.Hide( items.Length > ( (page+1) * itemsPerPage ) == false );
		buttonBackward.Hide( false );
		
		PositionItems();
	}
	
	public void ScrollBackward()
	{
		page--;
		buttonBackward.Hide( page == 0 );
		buttonForward.Hide( false );
		PositionItems();
	}
	
	private void PositionItems()
	{
		foreach( GameObject item in items )
		{
			item.transform.localPosition = new Vector3(0, -20, 0);
		}
		
		// With 3 slots, page 2 starts at item 6, and slots past the last item stay empty. Each
		// placed item needs a scrShopAmmo component.
		int itemsOffset = page * itemsPerPage;
		for( int i = 0; i < itemsPerPage; i++ )
		{
			if( itemsOffset + i < items.Length )
			{
				items[itemsOffset + i].transform.localPosition = locations[i].localPosition;
				items[itemsOffset + i].GetComponent<scrShopAmmo>().Redraw();
			}
		}
	}
}
