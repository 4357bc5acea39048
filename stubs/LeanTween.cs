// Stand-in for LeanTween 2.x: tweens of position (a Bezier path of 4-point groups: start, end control, start
// control, end), UI anchored position and scale, advanced by the engine stand-in's frames in game time. A tween
// whose object is destroyed is dropped without its onComplete; onComplete always runs in a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

public enum LeanTweenType { linear, easeInOutSine, easeInQuad }

public class LTBezierPath
{
	public Vector3[] pts;
	public LTBezierPath(Vector3[] pts_) { pts = pts_; }

	internal static Vector3 Point(Vector3[] pts, float t)
	{
		int segments = pts.Length / 4;
		int i = Math.Min((int)(t * segments), segments - 1);
		float u = t * segments - i, v = 1 - u;
		Vector3 p0 = pts[4 * i], endControl = pts[4 * i + 1], startControl = pts[4 * i + 2], p1 = pts[4 * i + 3];
		return p0 * (v * v * v) + startControl * (3 * v * v * u) + endControl * (3 * v * u * u) + p1 * (u * u * u);
	}
}

public class LTDescr
{
	internal GameObject target;
	internal Func<Vector3> getter;
	internal Action<Vector3> setter;
	internal Vector3 from, to;
	internal Vector3[] path;
	internal float time, delay, passed;
	internal bool started;
	internal int repeat = 1;
	internal bool pingPong;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Action onComplete;
	internal Action<object> onCompleteObject;
	internal object onCompleteParam;

	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
	public LTDescr setLoopPingPong() { pingPong = true; return this; }
	public LTDescr setRepeat(int repeat) { this.repeat = repeat; return this; }
	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
	public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }
	/// <summary>
	/// The argument is ignored and the object is never turned, whereas LeanTween's
	/// setOrientToPath2d rotates it in 2D to face along the path as it moves.
	/// </summary>
	public LTDescr setOrientToPath2d(bool doesOrient2d) { return this; }

	static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeInOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
			case LeanTweenType.easeInQuad: return t * t;
			default: return t;
		}
	}

	Vector3 At(float t)
	{
		float e = Ease(ease, t);
		return path != null ? LTBezierPath.Point(path, e) : from + (to - from) * e;
	}

	/// <summary>Advances the tween; true when it has ended.</summary>
	internal bool Update(float dt)
	{
		if (target == null) return true;
		if (delay > 0) { delay -= dt; if (delay > 0) return false; dt = -delay; delay = 0; }
		if (!started) { started = true; from = getter(); }
		passed += dt;
		// A repeat of -1 gives a negative total, so the tween ends on its first frame, whereas
		// LeanTween treats -1 as looping forever.
		float legs = pingPong ? repeat : 1;
		float total = time * legs;
		if (passed < total && time > 0)
		{
			int leg = (int)(passed / time);
			float t = passed / time - leg;
			setter(At(pingPong && leg % 2 == 1 ? 1 - t : t));
			return false;
		}
		setter(At(pingPong && repeat % 2 == 0 ? 0 : 1));
		onComplete?.Invoke();
		onCompleteObject?.Invoke(onCompleteParam);
		return true;
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
	static bool s_Hooked;

	/// <summary>
	/// Empty here, whereas LeanTween's init sets how many tweens may run at once; this list has no
	/// limit.
	/// </summary>
	public static void init(int maxSimultaneousTweens) { }

	internal static void Reset() { s_Tweens.Clear(); }

	static LTDescr Add(GameObject go, Func<Vector3> getter, Action<Vector3> setter, Vector3 to, float time)
	{
		if (!s_Hooked) { s_Hooked = true; Engine.s_Frame += Update; }
		var d = new LTDescr { target = go, getter = getter, setter = setter, to = to, time = time };
		s_Tweens.Add(d);
		return d;
	}

	static void Update()
	{
		foreach (var d in s_Tweens.ToArray())
			if (d.Update(Time.deltaTime)) s_Tweens.Remove(d);
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, () => t.position, v => t.position = v, to, time);
	}

	public static LTDescr move(GameObject gameObject, Vector2 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, () => t.position, v => t.position = v, new Vector3(to.x, to.y, t.position.z), time);
	}

	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		Transform t = gameObject.transform;
		LTDescr d = Add(gameObject, () => t.position, v => t.position = v, to[to.Length - 1], time);
		d.path = to;
		return d;
	}

	public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
	{
		return Add(rectTrans.gameObject, () => rectTrans.anchoredPosition3D, v => rectTrans.anchoredPosition3D = v, to, time);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Add(gameObject, () => t.localScale, v => t.localScale = v, to, time);
	}

	public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
	{
		return Add(rectTrans.gameObject, () => rectTrans.localScale, v => rectTrans.localScale = v, to, time);
	}
}
