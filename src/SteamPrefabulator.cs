using UnityEngine;

public class SteamPrefabulator : MonoBehaviour
{
	public GameObject steamPrefab;
	public GameObject nosteamPrefab;

	/// <summary>
	/// Needs BBConfigManager.instance. The steam prefab is used only when steamworksIsAvailable is
	/// true.
	/// </summary>
	public void bootstrap() {
		GameObject prefab = this.nosteamPrefab;
		if (BBConfigManager.instance.boolForKey("steamworksIsAvailable")) {
			prefab = steamPrefab;
		}
		//create the instance.
		GameObject theInstance = GameObject.Instantiate(prefab);
		theInstance.transform.parent = this.transform.parent;//parent it to whatever you set - could be null;
	}
}
