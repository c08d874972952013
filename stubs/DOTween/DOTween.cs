// Stand-in for DOTween (DG.Tweening): tweens that move their value each engine step over their duration, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		InQuad,
		OutBack
	}

	public abstract class Tween
	{
		internal Ease ease;
		internal TweenCallback onComplete;

		/// <summary>
		/// Moves the tween on by dt; true once it has ended and called OnComplete.
		/// </summary>
		internal abstract bool Advance(float dt);

		internal abstract bool Targets(object target);

		/// <summary>
		/// False once its target is destroyed or inactive, which drops it.
		/// </summary>
		internal abstract bool IsAlive();

		protected bool Complete()
		{
			onComplete?.Invoke();
			return true;
		}
	}

	public class Tweener : Tween
	{
		private readonly Component target;
		private readonly float duration;
		private readonly Func<Action<float>> start;
		private Action<float> apply;
		private float elapsed;

		/// <param name="start">reads the start value when the tween first moves, and returns what sets the value for an eased 0..1</param>
		internal Tweener(Component target, float duration, Func<Action<float>> start)
		{
			this.target = target;
			this.duration = duration;
			this.start = start;
			DOTween.Runner.tweens.Add(this);
		}

		internal override bool Advance(float dt)
		{
			apply ??= start();
			elapsed += dt;
			var t = duration > 0 ? Math.Min(elapsed / duration, 1f) : 1f;
			apply(Evaluate(t));
			return t >= 1 && Complete();
		}

		internal override bool Targets(object target)
		{
			return ReferenceEquals(this.target, target);
		}

		internal override bool IsAlive()
		{
			return target != null && target.gameObject.activeInHierarchy;
		}

		private float Evaluate(float t)
		{
			const float overshoot = 1.70158f;
			var u = t - 1;
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutBack: return 1 + (overshoot + 1) * u * u * u + overshoot * u * u;
				default: return t;
			}
		}
	}

	/// <summary>
	/// Plays its appended tweens one after another.
	/// </summary>
	public class Sequence : Tween
	{
		private readonly List<Tween> tweens = new List<Tween>();
		private int index;

		internal Sequence()
		{
			DOTween.Runner.tweens.Add(this);
		}

		public Sequence Append(Tween tween)
		{
			DOTween.Runner.tweens.Remove(tween);
			tweens.Add(tween);
			return this;
		}

		public Sequence Play()
		{
			return this;
		}

		internal override bool Advance(float dt)
		{
			if (index < tweens.Count && tweens[index].Advance(dt))
				index++;
			return index >= tweens.Count && Complete();
		}

		internal override bool Targets(object target)
		{
			return tweens.Any(t => t.Targets(target));
		}

		internal override bool IsAlive()
		{
			return index >= tweens.Count || tweens[index].IsAlive();
		}
	}

	public static class DOTween
	{
		private static DOTweenComponent runner;

		internal static DOTweenComponent Runner
		{
			get { return runner == null ? runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>() : runner; }
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static bool IsTweening(object target)
		{
			return runner != null && runner.tweens.Any(t => t.Targets(target));
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.localScale;
				return t => target.localScale = Vector3.Lerp(from, Vector3.one * endValue, t);
			});
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.position;
				return t => target.position = Vector3.Lerp(from, endValue, t);
			});
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato)
		{
			return Punch(target, duration, () => target.localScale, v => target.localScale = v, punch, vibrato, 1);
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			return Punch(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, vibrato, elasticity);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.alpha;
				return t => target.alpha = from + (endValue - from) * t;
			});
		}

		/// <summary>
		/// Drops the target's tweens without completing them.
		/// </summary>
		public static void DOKill(this Component target)
		{
			DOTween.Runner.tweens.RemoveAll(t => t.Targets(target));
		}

		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.ease = ease;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		// Swings vibrato times around the start value, dying out, and comes back to it; the swings
		// to the other side are scaled by elasticity.
		private static Tweener Punch(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 punch, int vibrato, float elasticity)
		{
			return new Tweener(target, duration, () =>
			{
				var from = get();
				return t =>
				{
					var swing = (float)Math.Sin(Math.PI * vibrato * t);
					set(from + punch * ((swing < 0 ? swing * elasticity : swing) * (1 - t)));
				};
			});
		}
	}
}

namespace DG.Tweening.Core
{
	/// <summary>
	/// Moves every running tween each frame.
	/// </summary>
	public class DOTweenComponent : MonoBehaviour
	{
		internal readonly List<Tween> tweens = new List<Tween>();

		private void Update()
		{
			foreach (var tween in tweens.ToList())
			{
				if (tweens.Contains(tween) && (!tween.IsAlive() || tween.Advance(Time.deltaTime)))
					tweens.Remove(tween);
			}
		}
	}
}
