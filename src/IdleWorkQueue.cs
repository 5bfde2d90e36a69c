/*
 * Runs queued actions, one per frame, on the scene's IdleWorkQueue, found lazily and cached in a
 * static. halt stops dispatch at once. resume only sets a flag, so the next Update re-enables work
 * and returns without running anything, and dispatch restarts the frame after.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class IdleWorkQueue : MonoBehaviour {
	private static IdleWorkQueue sharedInstance = null;

	public bool working = true;
	public bool resumeQueue = false;

	public List<Action> workQueue = new List<Action>();

	public static IdleWorkQueue instance {
		get {
			if (sharedInstance == null) {
				sharedInstance = FindObjectOfType(typeof(IdleWorkQueue)) as IdleWorkQueue;
				// If no instance exists the property returns null, and the static add, halt and
				// resume methods then throw.
				if (sharedInstance == null) {
					Debug.Log("Could not locate a IdleWorkQueue object. You have to have exactly one IdleWorkQueue in the scene.");
				}
			}
			
			return sharedInstance;
		}
	}

	public static void addAction(Action theTask) {
		instance.workQueue.Add(theTask);
	}

	public static void addActionToFrontOfQueue(Action theTask) {
		instance.workQueue.Insert(0, theTask);
	}

	public static void halt() {
		instance.working = false;
	}

	public static void resume() {
		instance.resumeQueue = true;
	}

	// Update is called once per frame
	public void Update () {
		if (resumeQueue == true) {
			working = true;
			resumeQueue = false;
			return;
		}

		if (working == false) {
			return;
		}

		if (workQueue.Count == 0) {
			return;
		}

		Action action = workQueue[0];
		// The action is removed before it runs, so an action that throws is not retried.
		workQueue.RemoveAt(0);
		action();
	}
}
