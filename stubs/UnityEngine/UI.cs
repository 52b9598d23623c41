// Stand-in for the Unity engine: the UI layout parts that the game's grid layout builds on (RectTransform with a
// size, RectOffset, GridLayoutGroup). Nothing is drawn; each frame the layout pass sizes and places the children.
using System;

namespace UnityEngine
{
	/// <summary>Added with AddComponent, it takes the place of the object's Transform.</summary>
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}

	public partial class Transform
	{
		internal void MoveTo(Transform n)
		{
			n.lp = lp; n.lr = lr; n.ls = ls;
			n.SetParentLocal(parentT);
			Detach();
			foreach (Transform c in Children()) c.SetParentLocal(n);
		}
	}

	public sealed partial class GameObject
	{
		Component ReplaceTransform(Type type)
		{
			Transform n = (Transform)Cloner.New(type);
			n.go = this;
			tr.MoveTo(n);
			components[components.IndexOf(tr)] = n;
			tr = n;
			return n;
		}
	}

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : MonoBehaviour
	{
		public RectOffset padding = new RectOffset();
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		protected virtual void SetLayout() { }

		// the layout pass, once a frame before drawing: input first, then the children are placed
		void LateUpdate()
		{
			if (rectTransform == null) return;
			CalculateLayoutInputHorizontal();
			SetLayout();
		}
	}

	/// <summary>Places its children in rows, left to right from the top left, in as many columns as fit.</summary>
	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
		public Vector2 spacing;

		protected override void SetLayout()
		{
			Rect r = rectTransform.rect;
			int columns = Mathf.Max(1, Mathf.FloorToInt((r.width - padding.left - padding.right + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				int col = i % columns, row = i / columns;
				child.localPosition = new Vector3(r.x + padding.left + col * (cellSize.x + spacing.x) + cellSize.x / 2f,
					r.y + r.height - padding.top - row * (cellSize.y + spacing.y) - cellSize.y / 2f, 0f);
				if (child is RectTransform) ((RectTransform)child).sizeDelta = cellSize;
			}
		}
	}
}
