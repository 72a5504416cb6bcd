// Stand-in for UnityEngine.UI's controls: Selectable, Button (onClick on a pointer click), InputField (text, onValueChanged, onEndEdit,
// isFocused) and ScrollRect (drags move its content; onValueChanged with the normalized position; inertia after a drag).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Handles pointer down/up as Unity's does (there for its visual states, none here), so a press on it goes to it and not to a parent.
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable() { return interactable; }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		string m_text = "";

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public bool isFocused { get; private set; }

		// As in Unity, a change of text, by the code or by typing, is sent to onValueChanged.
		public string text
		{
			get { return m_text; }
			set
			{
				value = value ?? "";
				if (m_text == value) return;
				m_text = value;
				onValueChanged.Invoke(m_text);
			}
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable()) return;
			isFocused = true;
		}

		// Ends editing: sent to onEndEdit with the text.
		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			onEndEdit.Invoke(m_text);
		}

		void OnDisable() { DeactivateInputField(); }
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }
		const float decelerationRate = 0.135f; // Unity's default, with inertia on
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		bool dragging;
		Vector2 lastPosition;

		RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

		// content and view corners in world space (the UI's world is screen pixels)
		void Bounds(out Vector2 contentMin, out Vector2 contentSize, out Vector2 viewMin, out Vector2 viewSize)
		{
			var c = new Vector3[4];
			content.GetWorldCorners(c);
			contentMin = c[0];
			contentSize = (Vector2)(c[2] - c[0]);
			View.GetWorldCorners(c);
			viewMin = c[0];
			viewSize = (Vector2)(c[2] - c[0]);
		}

		// 0 = left/bottom, 1 = right/top, as Unity; 0 on an axis where the content fits the view.
		public Vector2 normalizedPosition { get { return new Vector2(GetNormalized(0), GetNormalized(1)); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			Vector2 cMin, cSize, vMin, vSize;
			Bounds(out cMin, out cSize, out vMin, out vSize);
			float hidden = cSize[axis] - vSize[axis];
			if (hidden <= 0f) return (vMin[axis] > cMin[axis]) ? 1f : 0f;
			return (vMin[axis] - cMin[axis]) / hidden;
		}

		void SetNormalized(int axis, float value)
		{
			if (content == null) return;
			Vector2 cMin, cSize, vMin, vSize;
			Bounds(out cMin, out cSize, out vMin, out vSize);
			float hidden = cSize[axis] - vSize[axis];
			float wantedMin = vMin[axis] - value * hidden;
			MoveContent(axis, wantedMin - cMin[axis]);
		}

		// moves the content by a world (screen pixel) distance along one axis
		void MoveContent(int axis, float worldDelta)
		{
			if (Math.Abs(worldDelta) < 0.0001f) return;
			float scale = content.parent != null ? content.parent.lossyScale[axis] : 1f;
			Vector2 p = content.anchoredPosition;
			p[axis] += worldDelta / (scale == 0f ? 1f : scale);
			content.anchoredPosition = p;
		}

		// keeps the content over the view (Unity's clamped movement)
		void Clamp()
		{
			Vector2 cMin, cSize, vMin, vSize;
			Bounds(out cMin, out cSize, out vMin, out vSize);
			for (int axis = 0; axis < 2; axis++)
			{
				float lo = vMin[axis] - Math.Max(0f, cSize[axis] - vSize[axis]);
				float hi = cSize[axis] > vSize[axis] ? vMin[axis] : vMin[axis] + vSize[axis] - cSize[axis];
				if (cMin[axis] < lo) MoveContent(axis, lo - cMin[axis]);
				else if (cMin[axis] > hi) MoveContent(axis, hi - cMin[axis]);
			}
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			velocity = Vector2.zero;
			dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || !IsActive() || content == null) return;
			Vector2 d = eventData.delta;
			if (horizontal) MoveContent(0, d.x);
			if (vertical) MoveContent(1, d.y);
			Clamp();
			float dt = Time.unscaledDeltaTime > 0f ? Time.unscaledDeltaTime : 1f / 60f;
			velocity = new Vector2(horizontal ? d.x / dt : 0f, vertical ? d.y / dt : 0f);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

		protected virtual void LateUpdate()
		{
			if (content == null) return;
			float dt = Time.unscaledDeltaTime;
			if (!dragging && velocity != Vector2.zero)
			{
				MoveContent(0, velocity.x * dt);
				MoveContent(1, velocity.y * dt);
				Clamp();
				velocity *= (float)Math.Pow(decelerationRate, dt);
				if (velocity.magnitude < 1f) velocity = Vector2.zero;
			}
			Vector2 position = normalizedPosition;
			if (position != lastPosition)
			{
				lastPosition = position;
				onValueChanged.Invoke(position);
			}
		}
	}
}
