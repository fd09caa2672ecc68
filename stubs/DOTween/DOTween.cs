// Stands in for DOTween (DG.Tweening), the tween library: tweens that really run over the stand-in's frames
// (driven by Engine.OnFrame, advanced by Time.deltaTime). Only what the game's scripts call.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// This stub has only these ten eases; DOTween's Ease enum has many more, such as Linear and
	/// the Expo and Bounce families.
	/// </summary>
	public enum Ease { OutQuad, InOutSine, InCubic, OutCubic, InOutCubic, InCirc, InOutCirc, OutQuint, OutBack, OutElastic }

	/// <summary>Only the additive local rotation is used by the game.</summary>
	public enum RotateMode { LocalAxisAdd }

	public abstract class Tween
	{
		internal UnityEngine.Object target;
		internal float delay, elapsed, duration;
		internal int loops = 1;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal bool paused, killed, complete, started, nested;

		internal float Full { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }
		internal abstract void Startup();
		/// <summary>Sets the tweened value for a time inside one loop (0..duration).</summary>
		internal abstract void Apply(float time);

		/// <summary>Moves the tween to a time since it started (delay included); completes it at its end.</summary>
		internal void Goto(float time)
		{
			if (killed) return;
			if (!ReferenceEquals(target, null) && target == null) { Kill(); return; }
			elapsed = Math.Min(time, Full);
			if (elapsed < delay) return;
			if (!started) { started = true; Startup(); }
			Apply(elapsed >= Full || duration <= 0 ? duration : (elapsed - delay) % duration);
			if (elapsed < Full || complete) return;
			complete = true;
			onComplete?.Invoke();
			if (!nested) Kill();
		}

		/// <summary>
		/// Play and Pause return nothing here; in DOTween they return the tween itself, so calls
		/// can be chained.
		/// </summary>
		public void Play() { paused = false; }
		public void Pause() { paused = true; }
		public bool IsComplete() { return complete; }
		/// <summary>
		/// Kill takes no argument here; DOTween's Kill has an optional complete flag that runs the
		/// tween to its end first.
		/// </summary>
		public void Kill() { killed = true; DOTween.live.Remove(this); }
	}

	public class Tweener : Tween
	{
		readonly Func<Action<float>> startup;
		Action<float> set;

		/// <summary>startup reads the start value when the tween starts and gives the setter for an eased 0..1.</summary>
		internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
		{
			this.target = target; this.duration = duration; this.startup = startup;
			DOTween.Add(this);
		}

		internal override void Startup() { set = startup(); }
		internal override void Apply(float time) { set(DOTween.Evaluate(ease, duration <= 0 ? 1 : time / duration)); }
	}

	/// <summary>Tweens and callbacks one after another (only appending is used; a sequence does not loop).</summary>
	public class Sequence : Tween
	{
		readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
		int next;

		internal Sequence() { DOTween.Add(this); }

		public Sequence Append(Tween t)
		{
			t.nested = true;
			DOTween.live.Remove(t);
			items.Add((duration, t, null));
			duration += t.Full;
			return this;
		}

		public Sequence AppendInterval(float interval) { duration += interval; return this; }
		public Sequence AppendCallback(TweenCallback callback) { items.Add((duration, null, callback)); return this; }

		internal override void Startup() { }
		internal override void Apply(float time)
		{
			while (next < items.Count && time >= items[next].at)
			{
				var (at, tween, callback) = items[next];
				if (tween == null) callback();
				else
				{
					tween.Goto(time - at);
					if (!tween.complete && !tween.killed) return;
				}
				next++;
			}
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> live = new List<Tween>();
		static int lastFrame;

		public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
		{
			return ShortcutExtensions.Float(null, getter, setter, endValue, duration);
		}

		public static Sequence Sequence() { return new Sequence(); }

		internal static void Add(Tween t)
		{
			live.Add(t);
			Engine.OnFrame -= Update;
			Engine.OnFrame += Update;
		}

		static void Update()
		{
			if (Time.frameCount <= lastFrame) live.Clear(); // the engine was reset: forget the old run's tweens
			lastFrame = Time.frameCount;
			foreach (var t in live.ToArray())
			{
				if (t.killed || t.paused) continue;
				try { t.Goto(t.elapsed + Time.deltaTime); }
				catch (Exception e) { Debug.LogException(e); t.Kill(); }
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			float u = 1 - t;
			switch (ease)
			{
				case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1 - u * u * u;
				case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * u * u * u;
				case Ease.InCirc: return 1 - Mathf.Sqrt(1 - t * t);
				case Ease.InOutCirc: return t < 0.5f ? (1 - Mathf.Sqrt(1 - 4 * t * t)) / 2 : (Mathf.Sqrt(1 - 4 * u * u) + 1) / 2;
				case Ease.OutQuint: return 1 - u * u * u * u * u;
				case Ease.OutBack: return 1 + 2.70158f * -u * u * u + 1.70158f * u * u;
				case Ease.OutElastic: return t <= 0 || t >= 1 ? t : Mathf.Pow(2, -10 * t) * Mathf.Sin((10 * t - 0.75f) * 2 * Mathf.PI / 3) + 1;
				default: return 1 - u * u;
			}
		}
	}

	public static class ShortcutExtensions
	{
		internal static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
		{
			return new Tweener(target, duration, () => { float from = get(); return p => set(from + (end - from) * p); });
		}

		static Tweener Fade(UnityEngine.Object target, Func<Color> get, Action<Color> set, float end, float duration)
		{
			return Float(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, end, duration);
		}

		public static Tweener DOFade(this Image target, float endValue, float duration) { return Fade(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOFade(this TextMeshProUGUI target, float endValue, float duration) { return Fade(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) { return Fade(target, () => target.color, c => target.color = c, endValue, duration); }

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return Float(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
		{
			return Float(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				Vector3 from = target.localScale, to = new Vector3(endValue, endValue, endValue);
				return p => target.localScale = Vector3.LerpUnclamped(from, to, p);
			});
		}

		/// <summary>LocalAxisAdd: the angles are added to the start rotation.</summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			return new Tweener(target, duration, () => { Vector3 from = target.localEulerAngles; return p => target.localEulerAngles = from + endValue * p; });
		}

		/// <summary>Kills the running tweens of this target (completing them first when asked).</summary>
		public static void DOKill(this Component target, bool complete = false)
		{
			foreach (var t in DOTween.live.ToArray())
			{
				if (!ReferenceEquals(t.target, target)) continue;
				if (complete && t.loops >= 0) t.Goto(t.Full);
				t.Kill();
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}
}
