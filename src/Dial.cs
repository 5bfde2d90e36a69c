/*
 * Turns a 0 to 1 value into a needle angle on a dial and keeps the needle in proportion when the
 * tick image is resized. Start records the starting scales and the gap between the two images.
 * Each Update compares the tick scale with the stored one, calls setNeedle when it differs, and
 * then sets the needle rotation from value. updateValue takes either a literal fraction from a
 * chunk or a table description. For a table description it runs a count query, and queryComplete
 * turns the result into a fraction, then both paths animate the needle and fill in the sentence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DDBHelper;

public class Dial : MonoBehaviour 
{
	public Image ticks;
	public Image needle;
	public Text text;
	public float value = 0f;
	public float animationTime = 1.0f;
	public AnimationCurve animationCurve;

	/// <summary>
	/// Needle z angles at value 0 and value 1, for example min 90 and max -90 with value 0.5 gives
	/// 0.
	/// </summary>
	public float rotationMin;
	public float rotationMax;

	float currentTime = 0;
	string sentenceTemplate;

	float originalScaleTicks;
	float originalScaleNeedle;
	/// <summary>
	/// Difference between getHeight of the ticks and of the needle at startup, which setNeedle
	/// scales to keep the needle seated the same way.
	/// </summary>
	float originalDifferenceFromTop;
	float currentScaleTicks;

	// initial startup - store the original scales and offsets
	void Start()
	{
		originalScaleTicks = currentScaleTicks = getImageScale(ticks);
		originalScaleNeedle = getImageScale(needle);
		originalDifferenceFromTop = getHeight(ticks) - getHeight(needle);
	}

	void Update()
	{
		// check to see if scale has changed. if so apply change
		if ( currentScaleTicks != getImageScale(ticks) ) 
		{
			setNeedle();
		}

		// value is not clamped here, so anything outside 0 to 1 rotates the needle past either
		// end.
		Vector3 vector = needle.rectTransform.eulerAngles;
		vector.z = rotationMin + value * (rotationMax - rotationMin );
		needle.rectTransform.eulerAngles = vector;
	}

	public float getImageScale(Image image )
	{
		// Finds how much the sprite is scaled to fit its rect. A 100x50 sprite in a 300x100 rect
		// is height-limited, giving 100/50 = 2, and in a 200x200 rect it is width-limited, giving
		// 200/100 = 2.
		float imageAspect = image.sprite.rect.width / image.sprite.rect.height;
		if ( (image.rectTransform.rect.width / image.rectTransform.rect.height) > imageAspect )
		{
			return image.rectTransform.rect.height / image.sprite.rect.height;
		}
		else
		{
			return image.rectTransform.rect.width / image.sprite.rect.width;
		}
	}

	public float getHeight(Image image)
	{
		float scale = getImageScale( image );
		float size = scale * image.sprite.rect.height;
		// Combines position, pivot offset and displayed height. For scale 2, sprite height 50
		// (size 100), pivot.y 0 and y 10, this gives 10 + 50 + 100 = 160. Callers only use
		// differences of this value.
		return image.rectTransform.localPosition.y + ( 0.5f - image.rectTransform.pivot.y ) * size + size;
	}

	public void setNeedle()
	{
		currentScaleTicks = getImageScale( ticks );
		// If the ticks went from scale 1 to 1.5, the needle height and the stored gap are both
		// multiplied by 1.5.
		float scaleChange = currentScaleTicks / originalScaleTicks;

		needle.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, needle.sprite.rect.height * originalScaleNeedle * scaleChange);		

		float distanceFromTop = originalDifferenceFromTop * scaleChange;
		float currentHeightDiff = getHeight(ticks) - getHeight(needle);
		
		var pos = needle.rectTransform.localPosition;
		// Moves the needle by the error between the current gap and the scaled target gap.
		pos.y += currentHeightDiff - distanceFromTop;
		needle.rectTransform.localPosition = pos;
	}

	// animate the needle smoothly to another position
	public void animateNeedle( float toValue, System.Action callback = null )
	{
		// Stops coroutines on this behaviour so an earlier animation does not keep writing value.
		StopAllCoroutines();

		float start = value;
		BBAnimationHelper.lerpMe( this, animationTime, ( (float a) => { 
			// Interpolates from the value captured at call time, for example start 0.2, target 0.6
			// and a 0.5 give 0.4.
			value = start + (toValue - start)*a;
		}), callback, animationCurve );
	}

	// called from outside the system to update the dial with a particular value
	public void updateValue( Dictionary<string,object> chunk )
	{
		if ( !chunk.ContainsKey("value") ) 
		{
			return;
		}

		float val = -1;
		// A missing string or text that does not parse leaves val at -1, which sends the chunk
		// down the query path.
		if (!float.TryParse( (chunk["value"] as string), out val ))
		{
			val = -1;
		}
		value = 0;

		sentenceTemplate = "You and (%)% of players have ended up here.";
		if ( chunk.ContainsKey("sentence") ) 
		{
			sentenceTemplate = (chunk["sentence"] as string);
		}

		// if value is less than zero, then we need to query our backend to work it out
		if ( val >= 0 )
		{
			value = 0;
			// The literal path prints val * 100 unrounded, for example 0.25 prints "25".
			text.text = sentenceTemplate.Replace("(%)", (val *100).ToString() );
			BBAnimationHelper.playAfterDelay( this, 1, delegate() { animateNeedle( val ); } );
		}
		else 
		{
			Dictionary<string,string> attributes = MercuryAnalytics.getTableParams( chunk["value"] as string );

			// compare to other users of this app
			text.text = "Downloading statistical data...";
			
			// Both keys are read with the dictionary indexer, so a description lacking either one
			// throws.
			string arc = attributes["Arc"];
			string branch = attributes["Branch"];
			
			string tableName = MercuryAnalytics.tableNamePrefix;
			if ( attributes.ContainsKey("Game") )
			{
				tableName += attributes["Game"];
			}

			// Remembers when the query began so queryComplete can tell how long it took.
			currentTime = Time.timeSinceLevelLoad;
		    
		    DBWorker.Instance.QueryCount( tableName, "Arc-index", "Arc", arc, "Branch", branch, queryComplete, false );
		}
	}

	public void queryComplete(int scanned, int count, System.Exception e)
	{
		// Nothing scanned means no data, and dividing by it would be meaningless, so the
		// connection message is shown and the needle is left alone.
		if (scanned <= 0)
		{
			text.text = "Connection unavailable at the moment. Please try again later to access statistical data.";
			return;
		}

		// we want this animation to take at least 1 second, so we calculate if this can be made a little faster
		float time = Time.timeSinceLevelLoad - currentTime;
		// A query taking 0.3 s leaves a 0.7 s delay, and one taking 1.4 s gives 0.
		float delay = 1.0f - time;
		if ( delay < 0 ) 
		{
			delay = 0;
		}

		// For example 30 matches out of 120 scanned gives 0.25, shown as "25".
		float val = (float)count / scanned;
		text.text = sentenceTemplate.Replace("(%)", Mathf.Round( val* 100).ToString() );
		BBAnimationHelper.playAfterDelay( this, delay, delegate() { animateNeedle( val ); } );
	}
}
