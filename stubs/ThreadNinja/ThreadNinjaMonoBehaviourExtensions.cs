// Stand-in for Thread Ninja (CielaSpike, runs coroutine parts on a worker thread): StartCoroutineAsync, which here runs the coroutine on the main loop and passes over the markers without waiting a frame. Not the real library; see README.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return behaviour.StartCoroutine(RunOnMainLoop(routine));
		}

		static IEnumerator RunOnMainLoop(IEnumerator routine)
		{
			while (routine.MoveNext()) {
				if (routine.Current is Ninja) {
					continue;
				}
				yield return routine.Current;
			}
		}
	}
}
