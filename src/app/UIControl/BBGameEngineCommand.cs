/*
 * A MonoBehaviour with one static handleCommand method whose body is empty.
 */
using UnityEngine;

public class BBGameEngineCommand : MonoBehaviour {
  public static void handleCommand(string raw) {
  }
}
