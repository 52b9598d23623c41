// Stand-in for the Unity engine: the UI layout parts that the game's grid layout builds on (RectTransform with a
// size, RectOffset, GridLayoutGroup). Nothing is drawn; the layout input pass is the subclass's to fill in.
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
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
		public Vector2 spacing;
	}
}
