/*
 * Cross-fades, flips, tints, moves and scales the mesh and sprite renderers under this object by
 * driving shader properties on their materials through BBAnimationHelper.lerpMe. Awake indexes
 * every child renderer by its lowercased name into shared dictionaries, and every later call looks
 * up its material, texture base name and start position by that key. Each kind of animation keeps
 * its own coroutine per object, so a new call of one kind stops the running one of that kind while
 * other kinds keep running. OnEnable resets the transforms and reloads base textures, and
 * OnDisable clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshCrossFader : MonoBehaviour {

    public string imagePrefix;
    /// <summary>
    /// Running whole-object animations, kept so a new scaleTo or setRotation can stop the previous
    /// one first.
    /// </summary>
    Coroutine scaleCoroutine;
    Coroutine rotateCoroutine;
	/// <summary>
	/// Scale and angles captured in Awake; scaleTo and setRotation take their targets relative to
	/// these rather than to the current values.
	/// </summary>
	Vector3 originalImageScale;
    Vector3 originalImageAngle;
    Dictionary<string, MeshRenderer> meshes = new Dictionary<string, MeshRenderer>();
    Dictionary<string, SpriteRenderer> sprites = new Dictionary<string, SpriteRenderer>();
	/// <summary>
	/// Keyed by lowercased renderer name and filled from both meshes and sprites, so a sprite with
	/// the same name as a mesh overwrites the mesh's entry here and in the other shared maps.
	/// </summary>
	Dictionary<string, Material> materials = new Dictionary<string, Material>();
    Dictionary<string, string> textureNames = new Dictionary<string, string>();
    /// <summary>
    /// Shared by flipHorizontal and both texture fadeTo overloads, so any of them cancels the
    /// others on the same object.
    /// </summary>
    Dictionary<string, Coroutine> spriteCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Coroutine> colorCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Coroutine> brightnessCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Coroutine> alphaCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Coroutine> widthCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Coroutine> positionCoroutines = new Dictionary<string, Coroutine>();
    Dictionary<string, Vector3> originalPositions = new Dictionary<string, Vector3>();

    void Awake() {
        MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        foreach (MeshRenderer mesh in meshes) {
			this.meshes[mesh.name.ToLower()] = mesh;
			materials[mesh.name.ToLower()] = mesh.material;
            originalPositions[mesh.name.ToLower()] = mesh.transform.localPosition;
            // Drops the last 11 characters of the material name to get the base resource name; a
            // name shorter than that makes Substring throw.
            textureNames[mesh.name.ToLower()] = mesh.material.name.Substring(0, mesh.material.name.Length - 11);
        }
        foreach (SpriteRenderer sprite in sprites) {
            this.sprites[sprite.name.ToLower()] = sprite;
            materials[sprite.name.ToLower()] = sprite.material;
            originalPositions[sprite.name.ToLower()] = sprite.transform.localPosition;
            textureNames[sprite.name.ToLower()] = sprite.material.name.Substring(0, sprite.material.name.Length - 11);
        }
        originalImageScale = transform.localScale;
        originalImageAngle = transform.localEulerAngles;
    }

    void OnEnable() {
        // Undoes any scale, rotation or move left over from before the object was disabled.
        transform.localScale = originalImageScale;
        transform.localEulerAngles = originalImageAngle;
        foreach (MeshRenderer mesh in meshes.Values) {
            mesh.transform.localPosition = originalPositions[mesh.name.ToLower()];
        }
        foreach (SpriteRenderer sprite in sprites.Values) {
            sprite.transform.localPosition = originalPositions[sprite.name.ToLower()];
        }
        loadTextures();
    }

    void OnDisable() {
		foreach (Material mat in materials.Values ){
			// Textures are released here and restored by loadTextures in OnEnable.
			mat.mainTexture = null;
		}
    }
    
    public void loadTextures(string postfix = "") {

		// For each object, tries prefix + base + "_" + postfix first and falls back to prefix +
		// base; if neither loads, the material keeps its current texture.
		foreach (string meshName in materials.Keys) {
			Material mat = materials[meshName];
            Sprite sprite = Resources.Load<Sprite>(imagePrefix + textureNames[meshName] + "_" + postfix);
            if (sprite == null) {
                sprite = Resources.Load<Sprite>(imagePrefix + textureNames[meshName]);
            }
            if (sprite != null) {
                mat.mainTexture = sprite.texture;
            }
		}
		
    }

    public void scaleTo(float scale, float time = 1f, Action callback = null) {
        if (scaleCoroutine != null) {
            StopCoroutine(scaleCoroutine);
        }
		// Captured once so the lerp runs from the current scale even if a previous scale animation
		// was stopped partway. With original scale (1,1,1) and scale 2, a = 0.5 gives
		// (1.5,1.5,1.5).
		Vector3 start = transform.localScale;
        scaleCoroutine = BBAnimationHelper.lerpMe(this, time, (a) => {
			transform.localScale = start + (originalImageScale * scale - start) * a;
        }, () => {
            if(callback != null){
                callback();
            }
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

	public void setRotation(float rotation, float time = 0f, Action callback = null) {
        if (rotateCoroutine != null) {
            StopCoroutine(rotateCoroutine);
        }
		// Start is the signed offset from the original y angle in the range -180 to 180. With
		// original 90 and current 100, start is 10; rotation 30 then moves y from 100 to 120. The
		// default time of 0 asks lerpMe for an immediate change.
		float start = Mathf.DeltaAngle(originalImageAngle.y, transform.localEulerAngles.y);
        rotateCoroutine = BBAnimationHelper.lerpMe(this, time, (a) => {
			Vector3 newEulerAngles = transform.localEulerAngles;
			newEulerAngles.y = originalImageAngle.y + start + (rotation - start) * a;
			transform.localEulerAngles = newEulerAngles;
        }, () => {
            if (callback != null) {
                callback();
            }
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

	public void flipHorizontal(float time = 1f, Action callback = null, string objectName = null){
        if (objectName == null) {
			objectName = name.ToLower();
		}
		// With no name given, this object's own lowercased name must be a key in materials or the
		// lookup throws.
		Material material = materials[objectName];
		
		bool flip = material.GetFloat("_FlipTexA") > 0;
		
        // The current texture is copied into the second slot with the opposite flip, so blending
        // to 1 shows the same image mirrored.
        material.SetTexture("_TexB", material.GetTexture("_TexA"));
        material.SetFloat("_FlipTexB", flip ? 0 : 1);
	
		// Starting from the current blend lets a stopped fade resume instead of jumping back to 0.
		float start = material.GetFloat("_Blend");
        if (spriteCoroutines.ContainsKey(objectName) && spriteCoroutines[objectName] != null) {
            StopCoroutine(spriteCoroutines[objectName]);
        }
		spriteCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
            material.SetFloat("_Blend", start + (1f - start) * a);
		}, () => {
            // On completion the flip is moved onto the first texture and the blend is reset, so
            // the result looks the same while the second slot is free again. If the coroutine is
            // stopped, this never runs and the blend stays partway.
            material.SetFloat("_FlipTexA", flip ? 0 : 1);
			material.SetFloat("_Blend", 0);
			if (callback != null){
				callback();
			}
			
		}, BBAnimationHelper.instance.easeInEaseOut);
	}
	
	public void oscillate(float time = 1f, string objectName = null){
		// Each finished flip starts the next one, so this keeps going until another flipHorizontal
		// or fadeTo on the same object stops its coroutine.
		flipHorizontal(time, () => {
			oscillate(time, objectName);
		}, objectName);
	}
	
    public void fadeTo(Sprite sprite, float time = 1f, bool isFlipped = false, Action callback = null, string objectName = null) {
    
        if (objectName == null) {
			objectName = name.ToLower();
		}
		Material material = materials[objectName];
		
        if (spriteCoroutines.ContainsKey(objectName) && spriteCoroutines[objectName] != null) {
            StopCoroutine(spriteCoroutines[objectName]);
        }

        // A null sprite fades to no texture.
        Texture tex = null;
        if (sprite != null) {
            tex = sprite.texture;
        }
        material.SetTexture("_TexB", tex);
        material.SetFloat("_FlipTexB", isFlipped ? 1 : 0);
		float start = material.GetFloat("_Blend");
        spriteCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
            material.SetFloat("_Blend", start + (1f - start) * a);
		}, () => {
            // Only after the blend finishes does the new texture become the primary one; until
            // then both slots are in use.
            material.SetTexture("_TexA", tex);
            material.SetTexture("_TexB", null);
            material.SetFloat("_FlipTexA", isFlipped ? 1 : 0);
			material.SetFloat("_Blend", 0);
			if (callback != null){
				callback();
			}
			
		}, BBAnimationHelper.instance.easeInEaseOut);
	}
	
	
	public void fadeTo(string postfix, float time = 1f, bool isFlipped = false, Action callback = null, string objectName = null){
		// With no name, the fade fans out to every mesh and sprite key, and the caller's callback
		// is scheduled after the fade time rather than attached to any single object. A name that
		// is both a mesh and a sprite is faded twice, and the second call stops the first.
		if (objectName == null) {
            foreach (string name in meshes.Keys) {
				fadeTo(postfix, time, isFlipped, null, name);
			}
            foreach (string name in sprites.Keys) {
                fadeTo(postfix, time, isFlipped, null, name);
			}
			if (callback != null) {
                BBAnimationHelper.playAfterDelay(this, time, callback);
			}
			return;
		}
 
		Material material = materials[objectName];
		
        if (spriteCoroutines.ContainsKey(objectName) && spriteCoroutines[objectName] != null) {
            StopCoroutine(spriteCoroutines[objectName]);
        }
 
        // Same lookup order as loadTextures: the postfixed resource first, then the base one.
        Sprite sprite = Resources.Load<Sprite>(imagePrefix + textureNames[objectName] + "_" + postfix);
        if (sprite == null) {
            sprite = Resources.Load<Sprite>(imagePrefix + textureNames[objectName]);
        }
        Texture tex = null;
        if (sprite != null) {
            tex = sprite.texture;
        }
		material.SetTexture("_TexB", tex);
		material.SetFloat("_FlipTexB", isFlipped ? 1 : 0);
		float start = material.GetFloat("_Blend");
        spriteCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
            material.SetFloat("_Blend", start + (1f - start) * a);
		}, () => {
            material.SetTexture("_TexA", tex);
            material.SetTexture("_TexB", null);
            material.SetFloat("_FlipTexA", isFlipped ? 1 : 0);
			material.SetFloat("_Blend", 0);
			if (callback != null){
				callback();
			}
			
		}, BBAnimationHelper.instance.easeInEaseOut);
	}
	
	public void fadeTo(Color color, float time = 1f, Action callback = null, string objectName = null) {
        if (objectName == null) {
			objectName = name.ToLower();
		}
		Material material = materials[objectName];
		
        if (colorCoroutines.ContainsKey(objectName) && colorCoroutines[objectName] != null) {
            StopCoroutine(colorCoroutines[objectName]);
        }

        // Only the color channels are lerped; alpha is read back each step and kept, so fadeIn and
        // fadeOut can run at the same time on their own coroutines.
        Color start = material.GetColor("_Color");
        colorCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
			Color c = material.GetColor("_Color");
			float alpha = c.a;
			c = start + (color - start) * a;
			c.a = alpha;
			material.SetColor("_Color", c);
		}, () => {
			if (callback != null){
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}
	
	public void brightnessTo (float brightness, float time = 1f, Action callback = null, string objectName = null) {
        if (objectName == null) {
			objectName = name.ToLower();
		}
		Material material = materials[objectName];
		
		if (brightnessCoroutines.ContainsKey(objectName) && brightnessCoroutines[objectName] != null){
			StopCoroutine(brightnessCoroutines[objectName]);
		}
		// The brightness shader value is lerped linearly from its current value to the target.
		float start = material.GetFloat("_Brightness");
        brightnessCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
			material.SetFloat("_Brightness", start + (brightness - start) * a);
		}, () => {
			if (callback != null){
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void moveTo(Vector3 pos, float time = 1f, Action callback = null, string objectName = null) {
        if (objectName == null) {
			objectName = name.ToLower();
		}

        // If the name is in neither renderer map, mesh stays null and reading its transform below
        // throws.
        Renderer mesh = null;
        if (meshes.ContainsKey(objectName)) {
            mesh = meshes[objectName];
        } else if (sprites.ContainsKey(objectName)) {
            mesh = sprites[objectName];
        }
		
        if (positionCoroutines.ContainsKey(objectName) && positionCoroutines[objectName] != null) {
            StopCoroutine(positionCoroutines[objectName]);
        }
        Vector3 start = mesh.transform.localPosition;
        // Target is relative to the position saved in Awake. With original (0,0,0), pos (1,0,0)
        // and current (0.5,0,0), diff is (0.5,0,0) and the object ends at (1,0,0).
        Vector3 diff = originalPositions[objectName] + pos - start;
        positionCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
            mesh.transform.localPosition = start + diff * a;
		}, () => {
			if (callback != null){
				callback();
			}
		}, BBAnimationHelper.instance.easeInEaseOut);
	}

	public void fadeOut(float time = 1f, Action callback = null, string objectName = null) {
        // Does nothing while inactive, so no fade starts and the callback is not called.
        if (!isActiveAndEnabled) return;
        
        if (objectName == null) {
			foreach (string name in meshes.Keys) {
				fadeOut(time, null, name);
			}
			foreach (string name in sprites.Keys) {
                fadeOut(time, null, name);
			}
            if (callback != null) {
                BBAnimationHelper.playAfterDelay(this, time, callback);
            }
			return;
		}
		Material material = materials[objectName];

		if(alphaCoroutines.ContainsKey(objectName) && alphaCoroutines[objectName] != null){
			StopCoroutine(alphaCoroutines[objectName]);
		}
		float start = material.GetColor("_Color").a;
        alphaCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
			Color c = material.GetColor("_Color");
			// Scales the starting alpha down to 0 rather than lerping, so a = 0.5 from alpha 0.8
			// gives 0.4.
			c.a = start * (1f - a);
			material.SetColor("_Color", c);
		}, () => {
			// The texture is cleared once fully transparent; fadeIn does not restore it, so it
			// must be reloaded through loadTextures, setTexture or fadeTo.
			material.SetTexture("_TexA", null);
            if (callback != null) {
                callback();
            }
		}, BBAnimationHelper.instance.easeInEaseOut);		
	}

    public void fadeIn(float time = 1f, Action callback = null, string objectName = null) {

        if (objectName == null) {
            foreach (string name in meshes.Keys) {
                fadeIn(time, null, name);
            }
            foreach (string name in sprites.Keys) {
                fadeIn(time, null, name);
            }
            if (callback != null) {
                BBAnimationHelper.playAfterDelay(this, time, callback);
            }
            return;
        }
        Material material = materials[objectName];

        if (alphaCoroutines.ContainsKey(objectName) && alphaCoroutines[objectName] != null) {
            StopCoroutine(alphaCoroutines[objectName]);
        }
        float start = material.GetColor("_Color").a;
        alphaCoroutines[objectName] = BBAnimationHelper.lerpMe(this, time, a => {
            Color c = material.GetColor("_Color");
            // Raises alpha from its current value to 1 with the same per-object coroutine fadeOut
            // uses, so either call cancels the other.
            c.a = start + (1f - start) * a;
            material.SetColor("_Color", c);
        }, () => {
            if (callback != null) {
                callback();
            }
        }, BBAnimationHelper.instance.easeInEaseOut);
    }

    public void setTexture(Texture2D tex, string objectName = null) {
        if (objectName == null) {
			objectName = name.ToLower();
		}
		Material material = materials[objectName];
		// Set immediately without stopping a running texture fade, whose completion will replace
		// this texture when it finishes.
		material.SetTexture("_TexA", tex);
    }

    public bool isVisible(string objectName = null) {
        // An inactive object counts as hidden whatever its material alpha.
        if (!isActiveAndEnabled) return false;
        if (objectName == null) {
			// With no name, the object is visible if any material has alpha above 0.
			foreach (Material mat in materials.Values) {
                if (mat.GetColor("_Color").a > 0) {
                    return true;
                }
            }
            return false;
        }
        Material material = materials[objectName];
        return material.GetColor("_Color").a > 0;
    }
}
