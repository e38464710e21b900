/*
 * Stand-in for CielaSpike's Thread Ninja: a coroutine started with StartCoroutineAsync runs on a
 * background thread after `yield return Ninja.JumpBack` and on the main thread, as a plain
 * coroutine, after `yield return Ninja.JumpToUnity`. It starts in the background.
 */
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
	public static class Ninja
	{
		public static readonly object JumpBack = new object();
		public static readonly object JumpToUnity = new object();
	}

	public enum TaskState { Init, Running, Done, Cancelled, Error }

	public class Task : IEnumerator
	{
		readonly IEnumerator routine;
		System.Threading.Tasks.Task background;
		bool onMainThread;
		volatile bool ended;
		object current;

		public TaskState State { get; private set; }

		internal Task(IEnumerator routine)
		{
			this.routine = routine;
			State = TaskState.Running;
		}

		public object Current { get { return current; } }
		public void Reset() { }

		// Background: steps the routine on a worker until it jumps back to Unity or ends.
		void RunInBackground()
		{
			onMainThread = false;
			background = System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					while (routine.MoveNext())
						if (routine.Current == Ninja.JumpToUnity) return;
					ended = true;
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					ended = true;
				}
			});
		}

		public bool MoveNext()
		{
			while (true)
			{
				if (background != null)
				{
					if (!background.IsCompleted)
					{
						current = null;
						return true;
					}
					background = null;
					onMainThread = true;
					if (ended)
					{
						State = TaskState.Done;
						return false;
					}
				}
				if (!onMainThread)
				{
					RunInBackground();
					continue;
				}
				if (!routine.MoveNext())
				{
					State = TaskState.Done;
					return false;
				}
				object y = routine.Current;
				if (y == Ninja.JumpToUnity) continue;
				if (y == Ninja.JumpBack)
				{
					RunInBackground();
					continue;
				}
				current = y;
				return true;
			}
		}
	}

	public static class MonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}
	}
}
