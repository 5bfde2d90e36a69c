/*
 * Marks its GameObject to survive later scene loads, once Start runs.
 */
using UnityEngine;

public class BBDontDestroyRecursively : MonoBehaviour {

	void Start () {
	
		DontDestroyOnLoad (this.gameObject);

	}

}
