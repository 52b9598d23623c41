/*
 * Each horizontal layout pass sizes the grid's cells so that a fixed count of columns, or of rows
 * when m_IsColumn is false, fills the RectTransform. The other count comes from the number of
 * children, and cellSize is what remains after spacing and padding, split evenly.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[AddComponentMenu("Layout/Auto Grid Layout Group", 152)]
public class AutoGridLayout : GridLayoutGroup
{
	[SerializeField]
	private bool m_IsColumn;

	[SerializeField]
	private int m_Column = 1;

	[SerializeField]
	private int m_Row = 1;

	public override void CalculateLayoutInputHorizontal()
	{
		base.CalculateLayoutInputHorizontal();
		float columns = -1f;
		float rows = -1f;
		if (m_IsColumn)
		{
			columns = m_Column;
			if (columns <= 0f)
			{
				columns = 1f;
			}
			// With 7 children and 3 columns, ceil(7/3) gives 3 rows; with no children, Max keeps
			// it at 1.
			rows = Mathf.Max(1, Mathf.CeilToInt((float)base.transform.childCount / columns));
		}
		else
		{
			rows = m_Row;
			if (rows <= 0f)
			{
				rows = 1f;
			}
			columns = Mathf.Max(1, Mathf.CeilToInt((float)base.transform.childCount / rows));
		}
		float availableHeight = base.rectTransform.rect.height - (rows - 1f) * base.spacing.y - (float)(base.padding.top + base.padding.bottom);
		float availableWidth = base.rectTransform.rect.width - (columns - 1f) * base.spacing.x - (float)(base.padding.right + base.padding.left);
		base.cellSize = new Vector2(availableWidth / columns, availableHeight / rows);
	}
}
