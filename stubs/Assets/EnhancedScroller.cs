// Stand-in for EnhancedScroller (EnhancedUI's recycling list on a Unity ScrollRect), vertical only:
// asks its delegate for the number of cells and their sizes, asks for views only for the cells that
// are in view, recycles the views that scroll out, and jumps to a data index.
// The delegate interface and the delegates are in the first commit (src/EnhancedUI/).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScroller : MonoBehaviour
	{
		public enum TweenType
		{
			immediate
		}

		public enum CellViewPositionEnum
		{
			Before,
			After
		}

		/// <summary>The views on show, top to bottom.</summary>
		public List<EnhancedScrollerCellView> _activeCellViews = new List<EnhancedScrollerCellView>();

		IEnhancedScrollerDelegate _delegate;
		ScrollRect _scrollRect;
		RectTransform _container;
		readonly List<float> _sizes = new List<float>();
		readonly List<float> _offsets = new List<float>();
		float _totalSize;
		readonly SortedDictionary<int, EnhancedScrollerCellView> _shown = new SortedDictionary<int, EnhancedScrollerCellView>();
		readonly List<EnhancedScrollerCellView> _recycled = new List<EnhancedScrollerCellView>();
		readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> _prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();
		int _startIndex;
		int _endIndex = -1;
		float _lastPosition = float.NaN;
		float _lastViewSize = float.NaN;

		public IEnhancedScrollerDelegate Delegate
		{
			set { _delegate = value; }
		}

		/// <summary>Pixels scrolled from the top.</summary>
		public float ScrollPosition
		{
			get
			{
				Init();
				return _container.anchoredPosition.y;
			}
			set
			{
				Init();
				float position = Mathf.Clamp(value, 0f, ScrollSize);
				_container.anchoredPosition = new Vector2(_container.anchoredPosition.x, position);
				RefreshActive();
			}
		}

		float ViewSize
		{
			get
			{
				Init();
				RectTransform view = (_scrollRect.viewport != null) ? _scrollRect.viewport : (RectTransform)_scrollRect.transform;
				return view.rect.height;
			}
		}

		float ScrollSize
		{
			get { return Mathf.Max(0f, _totalSize - ViewSize); }
		}

		public int StartCellViewIndex
		{
			get { return _startIndex; }
		}

		public int EndCellViewIndex
		{
			get { return _endIndex; }
		}

		public int StartDataIndex
		{
			get { return _startIndex; }
		}

		public int EndDataIndex
		{
			get { return _endIndex; }
		}

		public int NumberOfActiveCells
		{
			get { return _activeCellViews.Count; }
		}

		void Awake()
		{
			Init();
		}

		// The scroller's own ScrollRect gets a container as its content, as EnhancedScroller sets it up.
		void Init()
		{
			if (_container != null) return;
			_scrollRect = GetComponent<ScrollRect>();
			if (_scrollRect == null) _scrollRect = gameObject.AddComponent<ScrollRect>();
			_scrollRect.horizontal = false;
			_scrollRect.vertical = true;

			var go = new GameObject("Container");
			_container = go.GetComponent<RectTransform>();
			_container.SetParent((_scrollRect.viewport != null) ? _scrollRect.viewport : transform, false);
			_container.anchorMin = new Vector2(0f, 1f);
			_container.anchorMax = new Vector2(1f, 1f);
			_container.pivot = new Vector2(0.5f, 1f);
			_container.sizeDelta = Vector2.zero;
			_container.anchoredPosition = Vector2.zero;
			_scrollRect.content = _container;
		}

		void Update()
		{
			if (_container == null) return;
			// the ScrollRect moves the container when dragged: show the cells that came into view
			if (_container.anchoredPosition.y != _lastPosition || ViewSize != _lastViewSize)
			{
				RefreshActive();
			}
		}

		/// <summary>Destroys every cell view, shown or recycled.</summary>
		public void ClearAll()
		{
			foreach (var view in _shown.Values)
			{
				if (view != null) Destroy(view.gameObject);
			}
			foreach (var view in _recycled)
			{
				if (view != null) Destroy(view.gameObject);
			}
			_shown.Clear();
			_recycled.Clear();
			_prefabOf.Clear();
			_activeCellViews.Clear();
			_startIndex = 0;
			_endIndex = -1;
		}

		/// <summary>Asks the delegate for the cells again and scrolls to the factor (0 = top, 1 = bottom).</summary>
		public void ReloadData(float scrollPositionFactor = 0f)
		{
			Init();
			foreach (var view in _shown.Values)
			{
				Recycle(view);
			}
			_shown.Clear();
			_activeCellViews.Clear();

			_sizes.Clear();
			_offsets.Clear();
			_totalSize = 0f;
			int count = (_delegate != null) ? _delegate.GetNumberOfCells(this) : 0;
			for (int i = 0; i < count; i++)
			{
				float size = _delegate.GetCellViewSize(this, i);
				_offsets.Add(_totalSize);
				_sizes.Add(size);
				_totalSize += size;
			}
			_container.sizeDelta = new Vector2(0f, _totalSize);
			ScrollPosition = scrollPositionFactor * ScrollSize;
		}

		/// <summary>A recycled view made from this prefab, or a new one, active and in the container.</summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			Init();
			for (int i = 0; i < _recycled.Count; i++)
			{
				var recycled = _recycled[i];
				EnhancedScrollerCellView prefab;
				if (recycled != null && _prefabOf.TryGetValue(recycled, out prefab) && prefab == cellPrefab)
				{
					_recycled.RemoveAt(i);
					recycled.gameObject.SetActive(true);
					return recycled;
				}
			}
			var go = Instantiate(cellPrefab.gameObject);
			go.transform.SetParent(_container, false);
			var view = (EnhancedScrollerCellView)go.GetComponent(cellPrefab.GetType());
			_prefabOf[view] = cellPrefab;
			go.SetActive(true);
			return view;
		}

		public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true, TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
		{
			if (_sizes.Count > 0)
			{
				int index = Mathf.Clamp(dataIndex, 0, _sizes.Count - 1);
				ScrollPosition = _offsets[index] + cellOffset * _sizes[index] - scrollerOffset * ViewSize;
			}
			if (jumpComplete != null) jumpComplete();
		}

		public float GetScrollPositionForCellViewIndex(int cellViewIndex, CellViewPositionEnum insertPosition)
		{
			if (_sizes.Count == 0) return 0f;
			int index = Mathf.Clamp(cellViewIndex, 0, _sizes.Count - 1);
			return (insertPosition == CellViewPositionEnum.Before) ? _offsets[index] : _offsets[index] + _sizes[index];
		}

		void Recycle(EnhancedScrollerCellView view)
		{
			if (view == null) return;
			view.gameObject.SetActive(false);
			_recycled.Add(view);
		}

		// Shows the cells that overlap the view and recycles the others.
		void RefreshActive()
		{
			float top = _container.anchoredPosition.y;
			float viewSize = ViewSize;
			_lastPosition = top;
			_lastViewSize = viewSize;

			int start = 0;
			while (start < _sizes.Count && _offsets[start] + _sizes[start] <= top) start++;
			int end = start - 1;
			while (end + 1 < _sizes.Count && (_offsets[end + 1] < top + viewSize || end + 1 == start)) end++;
			if (start >= _sizes.Count)
			{
				start = 0;
				end = -1;
			}

			var leaving = new List<int>();
			foreach (var index in _shown.Keys)
			{
				if (index < start || index > end) leaving.Add(index);
			}
			foreach (var index in leaving)
			{
				Recycle(_shown[index]);
				_shown.Remove(index);
			}

			for (int i = start; i <= end; i++)
			{
				if (_shown.ContainsKey(i)) continue;
				var view = _delegate.GetCellView(this, i, i);
				_shown[i] = view;
				if (view == null) continue;
				view.cellIndex = i;
				var rt = (RectTransform)view.transform;
				rt.anchorMin = new Vector2(0f, 1f);
				rt.anchorMax = new Vector2(1f, 1f);
				rt.pivot = new Vector2(0.5f, 1f);
				rt.sizeDelta = new Vector2(0f, _sizes[i]);
				rt.anchoredPosition = new Vector2(0f, -_offsets[i]);
			}

			_startIndex = start;
			_endIndex = end;
			_activeCellViews.Clear();
			foreach (var view in _shown.Values)
			{
				if (view == null) continue;
				_activeCellViews.Add(view);
				// sibling order follows the list's order, top to bottom
				view.transform.SetAsLastSibling();
			}
		}
	}

	public class EnhancedScrollerCellView : MonoBehaviour
	{
		public int cellIndex;
	}
}
