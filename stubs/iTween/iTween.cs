// Stand-in for the iTween plug-in (a global MonoBehaviour), compiled into the game assembly as Unity compiles
// plug-in sources. Each call adds an iTween component to the target that, after "delay", runs for "time" (or
// distance / "speed"): it moves, scales, shakes, fades or interpolates a value, then removes itself. It calls
// the callbacks named in the hash ("onstart", "onupdate", "oncomplete") by name on their "...target" object
// (the tweened object by default) with their "...params", as SendMessage does; ValueTo's onupdate gets the
// value. Every ease runs linearly; nothing is drawn.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each tween is a component. A static call adds one and copies the hash into it with lower-cased
/// keys. Its Update counts down the delay, then Begin takes the start and end values and the
/// duration. Apply sets each frame's step. At the end, oncomplete fires and the component destroys
/// itself. Stop destroys it without oncomplete.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInCubic, easeOutCubic, easeOutCirc, easeOutExpo, easeInOutExpo }

	private enum Kind { Move, Scale, ScaleBy, ShakePosition, ShakeScale, Value, Fade }

	private Kind kind;
	private Hashtable args;
	private float delay;
	private float time;
	private float elapsed;
	private bool running;
	private bool stopped;
	private object from;
	private object to;
	private Vector3 shakeAmount;

	/// <summary>
	/// An odd count of arguments silently drops the last one in this stub, whereas iTween itself
	/// logs an error and returns null for an odd count.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }
	public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleBy); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.ShakePosition); }
	public static void ShakeScale(GameObject target, Hashtable args) { Launch(target, args, Kind.ShakeScale); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }
	public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade); }

	// Stops every tween of the object, without their oncomplete.
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.stopped = true;
			Destroy(tween);
		}
	}

	private static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = new Hashtable();
		foreach (DictionaryEntry e in args)
		{
			tween.args[e.Key.ToString().ToLowerInvariant()] = e.Value;
		}
		tween.delay = tween.Float("delay", 0f);
	}

	private float Float(string key, float fallback)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	private bool IsLocal
	{
		get { return args.Contains("islocal") && (bool)args["islocal"]; }
	}

	// The start vector with "x"/"y"/"z" put in place of its parts (scaled by them for ScaleBy).
	private Vector3 Parts(Vector3 v, bool multiply)
	{
		if (args.Contains("x")) v.x = multiply ? v.x * Float("x", 1f) : Float("x", 0f);
		if (args.Contains("y")) v.y = multiply ? v.y * Float("y", 1f) : Float("y", 0f);
		if (args.Contains("z")) v.z = multiply ? v.z * Float("z", 1f) : Float("z", 0f);
		return v;
	}

	private Vector3 Position
	{
		get { return IsLocal ? transform.localPosition : transform.position; }
		set { if (IsLocal) transform.localPosition = value; else transform.position = value; }
	}

	private void Update()
	{
		if (stopped)
		{
			return;
		}
		if (!running)
		{
			delay -= Time.deltaTime;
			if (delay > 0f)
			{
				return;
			}
			Begin();
		}
		elapsed += Time.deltaTime;
		float percent = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		object value = Apply(percent);
		Callback("onupdate", kind == Kind.Value ? value : null);
		if (percent >= 1f && !stopped)
		{
			stopped = true;
			Callback("oncomplete", null);
			Destroy(this);
		}
	}

	// Takes the start values when the delay is over, as iTween does.
	private void Begin()
	{
		running = true;
		switch (kind)
		{
			case Kind.Move:
				from = Position;
				to = args.Contains("position") ? (Vector3)args["position"] : Parts(Position, false);
				break;
			case Kind.Scale:
			case Kind.ScaleBy:
				from = transform.localScale;
				to = args.Contains("scale") ? (Vector3)args["scale"] : Parts(transform.localScale, kind == Kind.ScaleBy);
				break;
			case Kind.ShakePosition:
			case Kind.ShakeScale:
				from = kind == Kind.ShakePosition ? Position : transform.localScale;
				shakeAmount = args.Contains("amount") ? (Vector3)args["amount"] : Parts(Vector3.zero, false);
				break;
			case Kind.Value:
				from = args["from"];
				to = args["to"];
				break;
			case Kind.Fade:
				Graphic graphic = GetComponentInChildren<Graphic>();
				from = graphic != null ? graphic.color.a : GetComponent<CanvasGroup>().alpha;
				to = Float("alpha", Float("a", Float("amount", 0f)));
				break;
		}
		time = Float("time", 1f);
		if (args.Contains("speed"))
		{
			float distance = from is Vector3 a ? (((Vector3)to) - a).magnitude : from is Color ? 1f : Mathf.Abs(Convert.ToSingle(to) - Convert.ToSingle(from));
			time = distance / Float("speed", 1f);
		}
		Callback("onstart", null);
	}

	private object Apply(float t)
	{
		switch (kind)
		{
			case Kind.Move:
				Position = Lerp((Vector3)from, (Vector3)to, t);
				return null;
			case Kind.Scale:
			case Kind.ScaleBy:
				transform.localScale = Lerp((Vector3)from, (Vector3)to, t);
				return null;
			case Kind.ShakePosition:
			case Kind.ShakeScale:
				Vector3 shaken = (Vector3)from;
				if (t < 1f)
				{
					float left = 1f - t;
					shaken += new Vector3(shakeAmount.x * UnityEngine.Random.Range(-1f, 1f), shakeAmount.y * UnityEngine.Random.Range(-1f, 1f), shakeAmount.z * UnityEngine.Random.Range(-1f, 1f)) * left;
				}
				if (kind == Kind.ShakePosition) Position = shaken; else transform.localScale = shaken;
				return null;
			// This stub fades UI Graphic components in the children and CanvasGroups on the
			// object, and takes its start alpha from them. iTween itself fades renderer materials
			// and similar targets, not these UI components.
			case Kind.Fade:
				float alpha = Convert.ToSingle(from) + (Convert.ToSingle(to) - Convert.ToSingle(from)) * t;
				foreach (Graphic g in GetComponentsInChildren<Graphic>(true))
				{
					Color c = g.color;
					c.a = alpha;
					g.color = c;
				}
				foreach (CanvasGroup group in GetComponents<CanvasGroup>())
				{
					group.alpha = alpha;
				}
				return null;
			default:
				if (from is Vector3 v) return Lerp(v, (Vector3)to, t);
				if (from is Color c0)
				{
					Color c1 = (Color)to;
					return new Color(c0.r + (c1.r - c0.r) * t, c0.g + (c1.g - c0.g) * t, c0.b + (c1.b - c0.b) * t, c0.a + (c1.a - c0.a) * t);
				}
				float f0 = Convert.ToSingle(from);
				return f0 + (Convert.ToSingle(to) - f0) * t;
		}
	}

	private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		return a + (b - a) * t;
	}

	// Calls the method named by args[which] on args[which + "target"] with the value or args[which + "params"].
	private void Callback(string which, object value)
	{
		string method = args[which] as string;
		if (string.IsNullOrEmpty(method))
		{
			return;
		}
		GameObject target = args[which + "target"] as GameObject ?? gameObject;
		object param = value ?? args[which + "params"];
		if (target == null)
		{
			return;
		}
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo info = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
					m => m.Name == method && m.GetParameters().Length <= 1);
				if (info == null)
				{
					continue;
				}
				try
				{
					info.Invoke(behaviour, info.GetParameters().Length == 0 ? null : new[] { param });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
				break;
			}
		}
	}
}
