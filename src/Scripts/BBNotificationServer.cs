using UnityEngine;
using System.Collections.Generic;

// Name-based notification hub: postNotification(name) calls the method `name` on every GameObject
// that observes `name` (SendMessage-style, receivers are optional; an argument goes to a 1-parameter receiver).
public class BBNotificationServer : MonoBehaviour {

	Dictionary<string, List<GameObject>> observers = new Dictionary<string, List<GameObject>>();

	static BBNotificationServer sharedInstance = null;

	public static BBNotificationServer instance {
		get {
			if (BBNotificationServer.sharedInstance == null) {
				BBNotificationServer.sharedInstance = UnityEngine.Object.FindObjectOfType(typeof(BBNotificationServer)) as BBNotificationServer;
				if (BBNotificationServer.sharedInstance == null) {
					Debug.Log("Could not locate a BBNotificationServer object. You have to have exactly one BBNotificationServer in the scene.");
				}
			}
			return BBNotificationServer.sharedInstance;
		}
	}

	// Like instance == null, without the log (used while objects are being torn down).
	public static bool isInstanceNull() {
		if (BBNotificationServer.sharedInstance == null) {
			BBNotificationServer.sharedInstance = UnityEngine.Object.FindObjectOfType(typeof(BBNotificationServer)) as BBNotificationServer;
		}
		return BBNotificationServer.sharedInstance == null;
	}

	public void addObserver(GameObject observer, string name) {
		List<GameObject> list = observersForName(name);
		if (!list.Contains(observer)) {
			list.Add(observer);
		}
	}

	public void removeObserver(GameObject observer, string name) {
		List<GameObject> list;
		if (observers.TryGetValue(name, out list)) {
			list.Remove(observer);
		}
	}

	public bool hasObserver(string name) {
		return liveObservers(name).Count > 0;
	}

	public void postNotification(string name) {
		deliver(name, false, null);
	}

	public void postNotification(string name, object arg) {
		deliver(name, true, arg);
	}

	void deliver(string name, bool hasArg, object arg) {
		List<GameObject> list = liveObservers(name);

		// observers may be added or removed by the receivers while we deliver
		List<GameObject> receivers = new List<GameObject>(list);
		foreach (GameObject observer in receivers) {
			if (observer == null || !list.Contains(observer)) {
				continue;
			}
			if (hasArg) {
				observer.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
			} else {
				observer.SendMessage(name, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	List<GameObject> observersForName(string name) {
		List<GameObject> list;
		if (!observers.TryGetValue(name, out list)) {
			list = new List<GameObject>();
			observers[name] = list;
		}
		return list;
	}

	// the observers of name, destroyed ones pruned
	List<GameObject> liveObservers(string name) {
		List<GameObject> list = observersForName(name);
		list.RemoveAll(observer => observer == null);
		return list;
	}
}
