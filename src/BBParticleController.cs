/*
 * Looks up particle prefabs in an inspector-assigned array, by exact name or by name prefix, and
 * spawns copies under a given transform. The static instance property finds the scene's controller
 * on first use and caches it. spawnEffect goes through that instance to
 * spawnSystemWithPrefixInParent, which uses systemWithPrefix for the lookup.
 */
using UnityEngine;

public class BBParticleController : MonoBehaviour 
{
	static BBParticleController sharedInstance = null;

	public GameObject[] particleSystems;
	public GameObject defaultEffect;

	public static BBParticleController instance
	{    
		get    
		{
			if(sharedInstance == null)
			{
				sharedInstance = FindObjectOfType(typeof(BBParticleController)) as BBParticleController;
				
				if (sharedInstance == null)
				{     
					Debug.Log ("Could not locate a BBMasterLayout object. You have to have exactly one BBMasterLayout in the scene.");
					return null;
				}
			}
			
			return sharedInstance;
		}
	}

	public GameObject prefabWithName(string effectName)
	{
		string lowerEffectName=effectName.ToLower ();
		for (int i=0; i<particleSystems.Length; i++) 
		{
			if(particleSystems[i].name.ToLower ()==lowerEffectName)
				return particleSystems[i];
		}
		// Unlike systemWithPrefix, a miss here returns defaultEffect instead of null.
		return defaultEffect;
	}


	public GameObject systemWithPrefix(string prefix)
	{
		string lowerPrefix = prefix.ToLower();
		
		for(int i=0;i<particleSystems.Length;i++)
		{
			// The first match in array order wins, so "fire" picks whichever of "fireball" or
			// "firework" comes first.
			if(particleSystems[i].name.ToLower().StartsWith(lowerPrefix))
				return particleSystems[i];
		}
		
		return null;
	}

	public static void spawnEffect(string effectPrefix,Transform parent)
	{
		instance.spawnSystemWithPrefixInParent(effectPrefix,parent);
	}

	public void spawnSystemWithPrefixInParent(string prefix,Transform parent)
	{
		GameObject effect=this.systemWithPrefix(prefix);
		
		if(effect==null) return;
		
		GameObject newObject=Instantiate (effect);
		newObject.transform.parent=parent;
		
		// Reuses the prefab's own local offset, placing the effect relative to the new parent as
		// the prefab was authored.
		newObject.transform.localPosition=effect.transform.localPosition;
		
		newObject.SetActive(true);
		
		ParticleSystem aSystem=newObject.GetComponent<ParticleSystem>();
		if(aSystem!=null) aSystem.Play(true);
	}
}
