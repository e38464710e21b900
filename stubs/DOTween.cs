/*
 * Stand-in for DOTween (DG.Tweening): DOLocalMove moves a transform over its duration, frame by
 * frame, then prints where it ended and runs OnComplete; DOKill stops the transform's tweens.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public class Tween
	{
		internal Transform target;
		internal Vector3 from, to;
		internal float duration, elapsed;
		internal TweenCallback onComplete;
	}

	public class Tweener : Tween { }

	public static class ShortcutExtensions
	{
		static readonly List<Tween> running = new List<Tween>();

		static void Frame()
		{
			foreach (Tween t in running.ToArray())
			{
				t.elapsed += Time.deltaTime;
				// Linear here, while DOTween's default ease is OutQuad.
				float k = t.duration <= 0 ? 1 : t.elapsed / t.duration;
				t.target.localPosition = Vector3.Lerp(t.from, t.to, k);
				if (k >= 1)
				{
					running.Remove(t);
					StandInPlayer.Print("tween: " + t.target.path + " moved to " + t.to);
					if (t.onComplete != null) t.onComplete();
				}
			}
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			StandInPlayer.frameUpdate -= Frame;
			StandInPlayer.frameUpdate += Frame;
			var t = new Tweener { target = target, from = target.localPosition, to = endValue, duration = duration };
			running.Add(t);
			return t;
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			// complete is ignored here; DOTween given true first finishes the tween, firing
			// OnComplete.
			return running.RemoveAll(t => t.target == target);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}
}
