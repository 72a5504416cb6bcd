// Stand-in for UnityEngine.UI's layout components (LayoutElement, LayoutGroup, GridLayoutGroup), RectOffset and CanvasScaler: they keep their
// settings; no layout is computed (the start's scenes are built without one).
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}

namespace UnityEngine.UI
{
	public class LayoutElement : EventSystems.UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minHeight { get; set; } = -1f;
	}

	public abstract class LayoutGroup : EventSystems.UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
		protected RectTransform rectTransform { get { return (RectTransform)transform; } }

		// Unity's layout pass calls this; no layout is computed here, so only subclasses' own code runs when they call it.
		public virtual void CalculateLayoutInputHorizontal() { }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
	}

	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public float scaleFactor { get; set; } = 1f;
	}
}
