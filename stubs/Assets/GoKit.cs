// Stand-in for GoKit (Prime31's tween library): Go.to(target, duration, config) tweens public properties
// of the target (found by reflection: anchoredPosition, sizeDelta, localScale, position, or a named
// float/Color property) over the following frames, driven by a hidden MonoBehaviour's Update, and
// completes by itself, calling its update and complete handlers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every tween made by Go.to goes into one static list, which a runner object that survives scene
/// loads steps once per frame. A tween leaves the list when it completes, when it is destroyed
/// (including from inside its own update handler), or when its target has been destroyed. Start
/// values are read by reflection only once the delay has passed. A property that is missing, or not
/// both readable and writable, is logged and then skipped. This stub has only four ease types, far
/// fewer than GoKit's own GoEaseType.
/// </summary>
public enum GoEaseType
{
	Linear,
	QuadIn,
	QuadOut,
	QuadInOut
}

public enum GoTweenState
{
	Running,
	Complete,
	Destroyed
}

public static class Go
{
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoKitRunner runner;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (runner == null)
		{
			// a new runner after every object was destroyed (a reset): tweens of the old objects go with it
			tweens.Clear();
			var go = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<GoKitRunner>();
		}
		var tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	internal static void Step(float deltaTime)
	{
		foreach (var tween in tweens.ToArray())
		{
			if (tween.state != GoTweenState.Running || tween.Step(deltaTime))
			{
				tweens.Remove(tween);
			}
		}
	}
}

internal class GoKitRunner : MonoBehaviour
{
	void Update()
	{
		Go.Step(Time.deltaTime);
	}
}

public abstract class AbstractGoTween
{
	protected Action<AbstractGoTween> onCompleteHandler;

	public GoTweenState state { get; protected set; }

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
	}

	/// <summary>Stops the tween where it is, without completing it.</summary>
	public void destroy()
	{
		state = GoTweenState.Destroyed;
	}

	/// <summary>Advances the tween; true once it is over.</summary>
	internal abstract bool Step(float deltaTime);
}

public class GoTween : AbstractGoTween
{
	readonly object target;
	readonly float duration;
	readonly GoTweenConfig config;
	float elapsed;
	bool started;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		state = GoTweenState.Running;
	}

	internal override bool Step(float deltaTime)
	{
		var unityTarget = target as UnityEngine.Object;
		if (ReferenceEquals(target, null) || (!ReferenceEquals(unityTarget, null) && unityTarget == null))
		{
			state = GoTweenState.Destroyed;
			return true;
		}
		elapsed += deltaTime;
		if (elapsed < config.delay) return false;
		if (!started)
		{
			started = true;
			foreach (var property in config.properties)
			{
				property.Start(target);
			}
		}
		float t = (duration <= 0f) ? 1f : Mathf.Clamp01((elapsed - config.delay) / duration);
		float eased = Ease(config.easeType, t);
		foreach (var property in config.properties)
		{
			property.Apply(target, eased);
		}
		if (config.onUpdateHandler != null) config.onUpdateHandler(this);
		if (state != GoTweenState.Running) return true;
		if (t < 1f) return false;

		state = GoTweenState.Complete;
		if (config.onCompleteHandler != null) config.onCompleteHandler(this);
		if (onCompleteHandler != null) onCompleteHandler(this);
		return true;
	}

	static float Ease(GoEaseType type, float t)
	{
		switch (type)
		{
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return t * (2f - t);
			case GoEaseType.QuadInOut: return (t < 0.5f) ? 2f * t * t : -1f + (4f - 2f * t) * t;
			default: return t;
		}
	}
}

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal float delay;
	internal Action<AbstractGoTween> onCompleteHandler;
	internal Action<AbstractGoTween> onUpdateHandler;

	GoTweenConfig Add(string propertyName, object endValue, bool isRelative)
	{
		properties.Add(new GoTweenProperty(propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
	{
		return Add("anchoredPosition", endValue, isRelative);
	}

	public GoTweenConfig anchoredPosition3D(Vector3 endValue, bool isRelative = false)
	{
		return Add("anchoredPosition3D", endValue, isRelative);
	}

	public GoTweenConfig sizeDelta(Vector2 endValue, bool isRelative = false)
	{
		return Add("sizeDelta", endValue, isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		return Add("localScale", endValue, isRelative);
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
	{
		return Add("position", endValue, isRelative);
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		return Add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		return Add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}

	public GoTweenConfig onUpdate(Action<AbstractGoTween> onUpdate)
	{
		onUpdateHandler = onUpdate;
		return this;
	}
}

// One tweened property: its start value is read when the tween starts (after the delay).
internal class GoTweenProperty
{
	readonly string name;
	readonly object endValue;
	readonly bool isRelative;
	PropertyInfo info;
	object from;
	object to;

	public GoTweenProperty(string name, object endValue, bool isRelative)
	{
		this.name = name;
		this.endValue = endValue;
		this.isRelative = isRelative;
	}

	public void Start(object target)
	{
		info = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
		if (info == null || !info.CanRead || !info.CanWrite)
		{
			Debug.LogError("GoKit: " + target.GetType().Name + " has no public property " + name);
			info = null;
			return;
		}
		from = info.GetValue(target);
		to = isRelative ? Lerp(from, endValue, 1f, true) : endValue;
	}

	public void Apply(object target, float t)
	{
		if (info != null) info.SetValue(target, Lerp(from, to, t, false));
	}

	// a + (b - a) * t, or a + b when adding
	static object Lerp(object a, object b, float t, bool add)
	{
		if (a is float)
		{
			float fa = (float)a, fb = Convert.ToSingle(b);
			return add ? fa + fb : fa + (fb - fa) * t;
		}
		if (a is Vector2)
		{
			Vector2 va = (Vector2)a, vb = (Vector2)b;
			return add ? va + vb : va + (vb - va) * t;
		}
		if (a is Vector3)
		{
			Vector3 va = (Vector3)a, vb = (Vector3)b;
			return add ? va + vb : va + (vb - va) * t;
		}
		Color ca = (Color)a, cb = (Color)b;
		if (add) return ca + cb;
		return new Color(ca.r + (cb.r - ca.r) * t, ca.g + (cb.g - ca.g) * t, ca.b + (cb.b - ca.b) * t, ca.a + (cb.a - ca.a) * t);
	}
}
