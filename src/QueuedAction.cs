using System;
using System.Collections.Generic;

// A chunk waiting in a MercuryMouseActions queue, with the queued command that will run it.
public class QueuedAction {
	public Dictionary<string, object> chunk;
	/// <summary>
	/// Run from the queue with the substituted chunk and false; inline chunks pass true instead.
	/// </summary>
	public Action<Dictionary<string, object>, bool> action;
}
