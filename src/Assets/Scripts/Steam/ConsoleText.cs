using UnityEngine;

// The debug console's log: hands the line on to the Unity log.
public static class ConsoleText {

	/// <summary>
	/// No filtering or formatting: every line goes to Debug.Log at info level.
	/// </summary>
	public static void Log(string message) {
		Debug.Log(message);
	}
}
