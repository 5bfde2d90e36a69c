/*
 * Drives one on-screen text panel: title, body text, portrait, input field and a choice button
 * that moves the story to another section. Body text is built up through a BBTextBuilder and then
 * shown by playText. playText hands it to external listeners of startTeletype when any are
 * registered. Otherwise it shows the text at once, or types it out in the animateText coroutine
 * with punctuation-based pauses, forced line breaks and inline [[type:value]] commands run as they
 * are reached. Calling makeDialogBox on a template returns a pooled copy, reusing an inactive one
 * after restoring the font, image, button colours and listener state cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Generic UnityEvent types need a concrete serializable subclass to appear in the inspector.
/// </summary>
[System.Serializable]
public class FloatEvent : UnityEvent<float> { }

public class DialogBox : MonoBehaviour
{
	[HideInInspector] public GameObjectHandler handler;
	[HideInInspector] public RelativeSizeFitter fitter;

	public DialogBoxType type;

	public Text titleLabel;
	public Text textLabel;
	public Image portraitImage;
	public InputField inputField;
	public Button button;

	private RectTransform rectTransform;
	private RectTransform textRectTransform;

	/// <summary>
	/// Folder inside Resources that setPortraitImage loads sprites from.
	/// </summary>
	private string imagePathPrefix = "GAML/Images/";
	public float textSpeed = 1;
	public float originalTextSpeed = 1;

	public bool typeOutText;
	BBTextBuilder textBuilder = new BBTextBuilder();
	string textToAnimate = string.Empty;
    /// <summary>
    /// Text taken from the builder that playText is about to show, and it is emptied once placed in
    /// the label.
    /// </summary>
    string leftoverText = string.Empty;

    /// <summary>
    /// Copies made by makeDialogBox, kept so inactive ones can be reused.
    /// </summary>
    public List<DialogBox> pool = new List<DialogBox>();

	/// <summary>
	/// The turn-to chunk from setTurnTo, which is read later by doTurnTo, checkExpression and
	/// pickupLinkObject. makeDialogBox also reads it to remove the callback listener.
	/// </summary>
	private Dictionary<string,object> value;
	private int turnToNumber = 0;

    public UnityEvent startTeletype;
    public UnityEvent skipTeletype;
    public FloatEvent changeTeletypeSpeed;

    /// <summary>
    /// Set by skipToTheEndOfAnimation so the typing coroutine stops waiting and finishes within the
    /// frame.
    /// </summary>
    bool skipToTheEnd = false;
    /// <summary>
    /// Non-null only while an animation is in progress, and it is used as that flag by
    /// skipToTheEndOfAnimation and finishCalled.
    /// </summary>
    System.Action completionAfterAnimation = null;

    int currentFontSize;
    bool fontOverride = false;

	ColorBlock originalTurnToColors;

	float originalImageWidth;

	/// <summary>
	/// Body text rect height recorded by playText, and 0 until the first playText. setHeight falls
	/// back to it and doesTextClipWithWord compares against it.
	/// </summary>
	float originalHeight;

	Font originalFont;
	int originalFontSize;
	TextAnchor originalFontAlignment; 

	void Awake()
	{
		// Font, size, alignment, image width and button colours are cached so makeDialogBox can
		// restore a reused box.
		handler = GetComponent<GameObjectHandler>();
		fitter = GetComponent<RelativeSizeFitter>();
		rectTransform = GetComponent<RectTransform>();
		if ( textLabel != null)
		{
			textRectTransform = textLabel.GetComponent<RectTransform>();
			originalFont = textLabel.font;
			originalFontSize = textLabel.fontSize;
			originalFontAlignment = textLabel.alignment;
			currentFontSize = originalFontSize;
		}

		if ( portraitImage != null)
		{
			originalImageWidth = portraitImage.rectTransform.rect.width;
		}

		if ( button != null) 
		{
			originalTurnToColors = button.colors;
		}

		originalTextSpeed = textSpeed;
	}

	// MARK: - Setters

	public float getWidth()
	{
		if (rectTransform == null)
		{
			rectTransform = GetComponent<RectTransform>();
		}
		return rectTransform.rect.width;
	}

	public void setWidth( float width )
	{
		if (rectTransform == null)
		{
			rectTransform = GetComponent<RectTransform>();
		}
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	/// <summary>
	/// A negative height, including the default, restores originalHeight.
	/// </summary>
	public void setHeight( float height = -1 )
	{
		if (rectTransform == null)
		{
			rectTransform = GetComponent<RectTransform>();
		}

		if ( height < 0)
		{
			height = originalHeight;
		}

		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	public void scaleImageWidth( float width )
	{
		// width is a multiplier of the width cached in Awake, for example 0.5 halves it.
		portraitImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, originalImageWidth * width );
	}

	// MARK: - Setting TEXT

	public void setFont( Dictionary<string,object> chunk )
	{
		fontOverride = true;
		string fontName = (chunk["value"] as string);
		if ( chunk.ContainsKey("size") )
		{
			// The size is only stored, and setTitle applies it. int.Parse throws on text that is
			// not a whole number.
			currentFontSize = int.Parse( chunk["size"] as string );
		}
		
		if (titleLabel != null)
		{
			titleLabel.font = BBFontController.instance.fontWithName(fontName);
		}
		
		if (textLabel != null)
		{
            textLabel.font = BBFontController.instance.fontWithName(fontName);
		} 
	}

	public void setAlign( Dictionary<string,object> chunk )
	{
		if ( textLabel != null )
		{
			// Values other than center, left and right leave the alignment as it was.
			string align = (chunk["value"] as string);
			if ( align == "center" )
			{
				textLabel.alignment = TextAnchor.MiddleCenter;
			}
			else if ( align == "left" )
			{
				textLabel.alignment = TextAnchor.MiddleLeft;
			}
			else if ( align == "right" )
			{
				textLabel.alignment = TextAnchor.MiddleRight;
			}
		}
	}
	
	public void setTitle(string title)
	{
		if (titleLabel == null)
		{
			return;
		}
		
		titleLabel.text = title;
		// Scaled by the global font size factor, which DyslexicFontToggler changes.
		titleLabel.fontSize = Mathf.RoundToInt(currentFontSize * BBFontController.instance.fontSizeFactor);
	}
		
	public void setPortraitImage(string name)
	{
		if (portraitImage == null)
		{
			return;
		}
		
		// The loaded sprite is null when no resource matches the name.
		portraitImage.sprite = Resources.Load<Sprite>(imagePathPrefix + name);
	}
	
	// sets up the dialog box, but with a call to BBTextBuilder instead to correctly setup the rich text
	public void setText(string text)
	{
		setText(text, true);
	}
	
	public void setText(string text, bool show)
	{
		if (textLabel == null)
		{
			return;
		}

		if ( show )
		{
			textLabel.text = text;
		}

		// The builder is reloaded with the plain text even when show is false, so playText can
		// show it later. Any running animation is ended and leftover text is dropped.
		textBuilder.reset();
		textBuilder.handleText(text);
		skipToTheEndOfAnimation();
        leftoverText = string.Empty;
	}

	public void setText(Dictionary<string,object> chunk, bool show)
	{
		if (textLabel == null)
		{
			return;
		}
		
		textBuilder.reset();
		addText(chunk, show);
	}

	// MARK: - Adding TEXT

	public void addText(string text)
	{
		addText( text, true );
	}

	public void addText(string text, bool show)
	{
		if (textLabel == null)
		{
			return;
		}

		string punctuation = ".,()!?\"'";

		string value = textLabel.text;
        
        // Empty input becomes a paragraph break. Other text gets a leading space unless the label
        // is empty, the text starts with "{" or with punctuation. For example "Hello" plus "world"
        // gives "Hello world", and "Hello" plus "!" gives "Hello!".
        if ( text == string.Empty )
        {
            text = "\n\n";
        }
		else if ( (textLabel.text.Length > 0) && !text.StartsWith("{") ) 
		{
			if (!punctuation.Contains(text[0].ToString()))
			{
				value += " ";
			}
        }

		value += text;

		if ( show )
		{
			textLabel.text = value;
		}

		// The builder is rebuilt from the whole combined string, not just the added part.
		textBuilder.reset();
		textBuilder.handleText(value);
	}

	public void addText(Dictionary<string,object> chunk)
	{
		addText(chunk, true);
	}

	public void addText(Dictionary<string,object> chunk, bool show)
	{
		string type = chunk["type"] as string;

		textBuilder.handleTag(type, chunk);

		if ( show )
		{
			// The builder is reset and refilled by setText with its own string, which also ends
			// any running animation.
			setText( textBuilder.stringValue() );
		}
	}

    // MARK: - Turn to

	public void setTurnTo( Dictionary<string,object> value_, int id )
	{
		turnToNumber = id;
		value = value_;

		setText( value["link"] as string );

		// in history mode look at the current turnToChosenNumber - if it's the same as this one set it to 
		if ( BBGameController.instance.character.historyMode && !BBConfigManager.instance.boolForKey("in menu") )
		{
			ColorBlock colors = button.colors;
			int current = BBGameController.instance.character.turnToChosenNumber(false);
			button.interactable = false;
			if (current == turnToNumber)
			{
				colors.disabledColor = colors.highlightedColor;
				button.interactable = true;
			}
			button.colors = colors;
		}
		else
		{
			button.interactable = checkExpression();
		}

		if ( value.ContainsKey("callback") )
		{
			// This listener is removed again by makeDialogBox when the box is reused, which is why
			// value is kept.
			UnityAction action = value["callback"] as UnityAction;
			if ( action != null )
			{
				button.onClick.AddListener(action);
			}
		}
	}

	public bool checkExpression()
	{
		// A missing, null or empty expression always enables the button. Otherwise any positive
		// result from BBFilter enables it.
		if ( !value.ContainsKey("expression") || (value["expression"] == null) || (value["expression"] as string == string.Empty))
		{
			return true;
		}

		string theExpression = value["expression"] as string;
		int val = BBFilter.evaluateString( theExpression );
		if ( val > 0 )
		{
			return true;
		}

		return false;
	}

	public void pickupLinkObject()
	{
		if ( value == null )
		{
			return;
		}

		string gameID = value.ContainsKey("gameID") ? (value["gameID"] as string) : null;
		if (gameID == null)
		{
			return;
		}

		// Quantity defaults to 1 when the chunk has no "qty".
		int qty = 1;
		if ( value.ContainsKey("qty") )
		{
			qty = BBSystemHelper.intFromHashObject( value["qty"] );
		}
		BBGameController.instance.character.pickupItem( gameID, qty );
	}
	
	// Call the turn to button
	public void doTurnTo()
	{
		// When this returns true the press is consumed there and the turn-to does nothing.
		if (BBActionGoBack.ClickIfNotBusy(true))
		{
			return;
		}

		if ( !value.ContainsKey("sectionID") )
		{
			return;
		}

		// if we're in history mode we should just be able to push the right turnToChosenNumber & it'll do the rest
		if ( BBGameController.instance.character.historyMode && !BBConfigManager.instance.boolForKey("in menu") )
		{
			BBMasterLayout.instance.historyForward();
		}
		else
		{
			pickupLinkObject();

			// add a "choicemade" to the character - notification for Key Required Section action
			BBGameController.instance.character.pickupItem("choicemade", 1);
			BBNotificationServer.instance.postNotification("BBTurntoWasPressed");

			// Items are recorded before loadSection and use currentSectionID as read at that
			// moment. For section 12 and button 2 they are "been_12" and "chosen_12_2".
			int sectionID = BBSystemHelper.intFromHashObject( value["sectionID"] );

			// add in bool to all loaded sections to add a "been_section" bool for all loaded sections
			if ( !BBConfigManager.instance.boolForKey("in menu") )
			{
				BBGameController.instance.character.pickupItem("been_" + BBGameController.instance.character.currentSectionID, 1);	
				BBGameController.instance.character.pickupItem("chosen_" + BBGameController.instance.character.currentSectionID + "_" + turnToNumber, 1);
			}
			BBMasterLayout.instance.loadSection( sectionID );
		}
	}

	public void doInputTurnTo()
	{
		if (value.ContainsKey("inputCallback"))
		{
			System.Action<string> action = value["inputCallback"] as System.Action<string>;
			if ( action != null )
			{
				// The input text is handed to the callback before the section changes.
				action( inputField.text );
			}
		}

		doTurnTo();
	}
	
	// MARK: - Text animation

	public string getNextWord(string line)
	{
        // Returns the prefix up to the first whitespace after a non-whitespace character, leading
        // whitespace included. For example "  hi there" gives "  hi", and text with no later
        // whitespace is returned whole.
        bool foundCharacter = false;

		for (int i = 0; i < line.Length; i++ )
		{
			bool isWhiteSpace = char.IsWhiteSpace(line[i]);
            
			if (!isWhiteSpace)
			{
				foundCharacter = true;
			}

			if (foundCharacter && isWhiteSpace) //found the space after the word
			{
				return line.Remove(i);
			}
		}

		return line;
	}

    public float testHeightWithWord( string word, int index )
    {
		string originalText = textLabel.text;

		//HAAAAACK - add in closing tags so we can test the length correctly
		while (word.Length > 0)
		{
			if (word.Contains("<b>") && !word.Contains("</b>"))
			{
				word = word + "</b>";
			}
			else if (word.Contains("</b>") && !word.Contains("<b>"))
			{
				word = word.Replace("</b>", string.Empty);
			}
			else if (word.Contains("<i>") && !word.Contains("</i>"))
			{
				word = word + "</i>";
			}
			else if (word.Contains("</i>") && !word.Contains("<i>"))
			{
				word = word.Replace("</i>", string.Empty);
			}
			else if (word.Contains("<color=") && !word.Contains("</color>"))
			{
				word = word + "</color>";
			}
			else if (word.Contains("</color>") && !word.Contains("<color="))
			{
				word = word.Replace("</color>", string.Empty);
			}
			else if (word.Contains("[["))
			{
				// remove any remaining inline commands so we don't show them
				int first = word.IndexOf("[[");
				int last = word.IndexOf("]]") + 2;
				word = word.Remove( first, last - first );
			}
			else
			{
				break;
			}
		}

		if (index < textLabel.text.Length)
		{
			// The word is inserted at the typing position only long enough to read
			// preferredHeight, and then the label is put back.
			textLabel.text = textLabel.text.Insert(index, word);
		}
		else
		{
			textLabel.text += word;
		}

        float height = textLabel.preferredHeight;
		textLabel.text = originalText;

        return height;
    }

    // Whether a line changes with the addition of the next word, indiciating a newline
    public bool doesLineChangeWithWord( string word, int index )
    {
        float currentHeight = textLabel.preferredHeight;

        float testHeight = testHeightWithWord(word, index);

        // Any change in preferred height is treated as the word wrapping onto a new line.
        return (testHeight != currentHeight );
    }

	public bool doesTextClipWithWord( string word, int index )
	{
		float currentHeight = textLabel.preferredHeight;
		float testHeight = testHeightWithWord(word, index);
		return testHeight > originalHeight;
	}
    
    public void skipToTheEndOfAnimation()
    {
        if (completionAfterAnimation != null)
        {
            // When external listeners are registered the skip is delegated to them. Otherwise the
            // flag makes the coroutine stop yielding.
            if (skipTeletype.GetPersistentEventCount() > 0)
            {
                skipTeletype.Invoke();
            }
            else // do internal complete & skip
            {
                skipToTheEnd = true;
            }
        }
    }

	public bool hasUnshownText()
	{
		return ( leftoverText != string.Empty ) || ( textBuilder.stringValue() != string.Empty );
	}

	public bool playText(System.Action completion)
	{
        // External teletype path: [[x]] commands become <callback="x"/> tags for the listener, and
        // the completion is kept until finishCalled. This path returns false.
        if (startTeletype.GetPersistentEventCount() > 0)
        {
            string animatedText = textBuilder.stringValue();
            animatedText = animatedText.Replace("[[", "<callback=\"");
            animatedText = animatedText.Replace("]]", "\"/>");
            textLabel.text = animatedText;
            leftoverText = string.Empty;

            textBuilder.reset();
            completionAfterAnimation = completion;
            startTeletype.Invoke();
            
            return false;
        }
        
        skipToTheEndOfAnimation();
        if (leftoverText == string.Empty)
        {
            // The trimmed builder text becomes the text to show, and the current rect height is
            // recorded as the clipping limit.
            leftoverText = textBuilder.stringValue().Trim();
			textBuilder.reset();

			originalHeight = textRectTransform.rect.height;
        }

        textLabel.text = leftoverText;
        leftoverText = string.Empty;

        if (!typeOutText)
        {
			// Without typing, inline commands are run and stripped at once, and completion is
			// called synchronously.
			textLabel.text = removeInlineCommands(textLabel.text);
            completion();
        }
        else
        {
			textToAnimate = textLabel.text;
			textLabel.text = string.Empty;
			StartCoroutine(animateText(completion));
        }

        return (leftoverText.Length > 0);

    }

	// Coroutine to animate text out
	public IEnumerator animateText(System.Action completion)
	{
		float timeStarted = Time.timeSinceLevelLoad;
        // Scheduled time of the next character, which advances per character independently of real
        // time.
        float currentTime = timeStarted;
		completionAfterAnimation = completion;

        string longpunctuation = ".!?";
        string shortpunctuation = ",;:";

        //pipeline 2: enjoy the text typing out character by character!
        int index = 0;
        string paraToAnimate = textToAnimate;
		while (paraToAnimate.Length > 0 )
        {
            //grab the next word, whether it's a word or a piece of punctuation at the end of a sentence
            string wordToAnimate = getNextWord(paraToAnimate);
            // The rest keeps its leading whitespace, so the next word starts with the separating
            // space.
            paraToAnimate = paraToAnimate.Substring( wordToAnimate.Length );

            bool lineChange = doesLineChangeWithWord(wordToAnimate, index);
            if (lineChange)
            {
                // TrimStart with an empty array trims whitespace, so the space before a wrapped
                // word is replaced by an explicit newline.
                wordToAnimate = wordToAnimate.TrimStart(new char[] { });

				if (index < textLabel.text.Length)
				{
					textLabel.text = textLabel.text.Insert(index, "\n");
				}
				else
				{
					textLabel.text += '\n';
				}

				index++;
            }

            //animate in the letters one by one
            for (int i = 0; i < wordToAnimate.Length; i++)
            {
				// Runs any tags or commands at position i before the next visible character,
				// several in a row if needed.
				while( i < wordToAnimate.Length )
				{
					if ( (wordToAnimate.Length >= i + 3 ) && (wordToAnimate.Substring( i, 3 )== "<b>" ) )
					{
						i += 3;
						// need to put <b></b> into text and advance index by 3
						if (index < textLabel.text.Length)
						{
							// An empty pair is inserted and index is moved past "<b>", so later
							// characters land inside it. The matching "</b>" then only moves index
							// past the closing tag.
							textLabel.text = textLabel.text.Insert(index, "<b></b>");
						}
						else
						{
							textLabel.text += "<b></b>";
						}
						index += 3;
					}
					else if ( (wordToAnimate.Length >= i + 4 ) && (wordToAnimate.Substring( i, 4 )== "</b>" ) )
					{
						i += 4;
						index += 4;
					}
					else if ( (wordToAnimate.Length >= i + 3 ) && (wordToAnimate.Substring( i, 3 )== "<i>" ) )
					{
						i += 3;
						// need to put <i></i> into text and advance index by 3
						if (index < textLabel.text.Length)
						{
							textLabel.text = textLabel.text.Insert(index, "<i></i>");
						}
						else
						{
							textLabel.text += "<i></i>";
						}
						index += 3;
					}
					else if ( (wordToAnimate.Length >= i + 4 ) && (wordToAnimate.Substring( i, 4 )== "</i>" ) )
					{
						i += 4;
						index += 4;
					}
					else if ( (wordToAnimate.Length >= i + 7 ) && (wordToAnimate.Substring( i, 7 )== "<color=" ) )
					{
						// The whole opening tag, up to its ">", is inserted together with a
						// closing tag, and index stops after the opening tag.
						string toInsert = wordToAnimate.Substring( i, wordToAnimate.IndexOf(">",i) + 1 - i);
						i += toInsert.Length;
						// need to put the color tag and </color> into text and advance index past the opening tag
						if (index < textLabel.text.Length)
						{
							textLabel.text = textLabel.text.Insert( index, toInsert + "</color>");
						}
						else
						{
							textLabel.text += toInsert + "</color>";
						}
						index += toInsert.Length;
					}
					else if ( (wordToAnimate.Length >= i + 8 ) && (wordToAnimate.Substring( i, 8 )== "</color>" ) )
					{
						i += 8;
						index += 8;
					}
					else if ( (wordToAnimate.Length >= i + 2 ) && (wordToAnimate.Substring( i, 2 )== "[[" ) )
					{
						// get the whole command
						int next = wordToAnimate.IndexOf("]]", i) + 2;
						string theCommand = wordToAnimate.Substring( i, next - i);
						i += theCommand.Length;

						// then parse it into type and value and call doChunk

						string[] pieces = theCommand.Split(new char[] { ':' } );
						// Splits on ':', for example "[[name:arg]]" gives type "name" and value
						// "arg", and "[[name]]" gives type "name" with an empty value. The command
						// runs when typing reaches it.
						string type = pieces[0].TrimStart(new char[] {'['});
						string value = string.Empty;
						if ( pieces.Length > 1 )
						{
							value = pieces[1].TrimEnd(new char[]{']'});
						}
						else
						{
							type = type.TrimEnd(new char[]{']'});
						}

						Dictionary<string,object> chunk = new Dictionary<string,object>();
						chunk["type"] = type;
						chunk["value"] = value;
						chunk["inline"] = true;
						if ( !MercuryMouseActions.doChunk( type, chunk) )
						{
							Debug.LogWarning( "WARNING, unrecognised inline command: " + type + " -- " +  value ); 
						}
					}
					else
					{
						break;
					}
				}

				if (i >= wordToAnimate.Length)
				{
					break;
				}

                char toAdd = wordToAnimate[i];
                float basespeed = 0.05f;
                if (longpunctuation.Contains(toAdd.ToString()))
                {
                    // Delay per character is 0.05 s, times 5 after .!?, times 2 after ,;: and
                    // divided by 10 for whitespace. Each is then divided by textSpeed, so with
                    // textSpeed 2 a "." waits 0.125 s.
                    basespeed *= 5;
                }
                else if (shortpunctuation.Contains(toAdd.ToString()))
                {
                    basespeed *= 2;
                }
                else if (char.IsWhiteSpace(toAdd))
                {
                    basespeed /= 10;
                }

				if (index < textLabel.text.Length)
				{
					textLabel.text = textLabel.text.Insert(index,toAdd.ToString());
				}
				else
				{
					textLabel.text += toAdd;
				}

                //pipeline 3: for every letter to add, add it
                index++;

				currentTime += (basespeed / textSpeed);
                // Nothing is yielded while the schedule is behind real time, so typing catches up
                // after a slow frame. The skip flag makes the rest finish at once.
                if (currentTime <= Time.timeSinceLevelLoad || skipToTheEnd)
                {
                    continue;
                }
                yield return new WaitForSeconds(basespeed / textSpeed);
            }
        }

		// The final label is the source text with commands stripped but not re-run, since they
		// already ran while typing. This also replaces the newlines inserted during typing.
		textLabel.text = removeInlineCommands(textToAnimate, false);
        completion();
        completionAfterAnimation = null;
        skipToTheEnd = false;
    }

    public string removeInlineCommands(string text, bool executeCommands = true )
    {
		while (text.Contains("[[") )
		{
			int first = text.IndexOf("[[");
			int last = text.IndexOf("]]") + 2;

			if ( executeCommands )
			{
				// execute callback here
				string theCommand = text.Substring( first, last - first);
				
				// Same type:value parsing as in animateText. With executeCommands false the
				// commands are only removed.
				string[] pieces = theCommand.Split(new char[]{':'});
				string type = pieces[0].TrimStart(new char[]{'['});
				string value = string.Empty;
				if ( pieces.Length > 1 )
				{
					value = pieces[1].TrimEnd(new char[]{']'});
				}
				else
				{
					type = type.TrimEnd(new char[]{']'});
				}
				
				Dictionary<string,object> chunk = new Dictionary<string,object>();
				chunk["type"] = type;
				chunk["value"] = value;
				MercuryMouseActions.doChunk( type, chunk);
			}
			
			// remove command from text
			text = text.Remove( first, last - first );
		}

		return text;
    }

	// if this is a prefab we should drop into the scene and make a panel inside the scene & return that
	public DialogBox makeDialogBox( Transform theParent = null )
    {
        GameObject newPopup = null;
        DialogBox boxToReturn = null;
        foreach (DialogBox popup in pool)
        {
            // Takes the first inactive pooled box and restores the state cached in its Awake
            // before returning it.
            if (!popup.gameObject.activeSelf)
            {
                newPopup = popup.gameObject;
                boxToReturn = popup;
                boxToReturn.handler.setAlpha(0);
                boxToReturn.fontOverride = false;
                boxToReturn.turnToNumber = 0;
				if (boxToReturn.textLabel != null)
				{
					boxToReturn.textLabel.font = boxToReturn.originalFont;
					boxToReturn.textLabel.fontSize = boxToReturn.originalFontSize;
					boxToReturn.currentFontSize = boxToReturn.originalFontSize;
					boxToReturn.textLabel.alignment = boxToReturn.originalFontAlignment;
				}

				if (boxToReturn.portraitImage != null)
				{
					// clear out our sprite image stuff
					boxToReturn.portraitImage.sprite = null;
					boxToReturn.portraitImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, boxToReturn.originalImageWidth);
				}

				if (boxToReturn.button != null) 
				{
					boxToReturn.button.colors = boxToReturn.originalTurnToColors;
					if ( boxToReturn.value != null && boxToReturn.value.ContainsKey("callback") )
					{
						UnityAction action = boxToReturn.value["callback"] as UnityAction;
						if ( action != null )
						{
							boxToReturn.button.onClick.RemoveListener(action);
						}
					}
				}

				// reset our stored value info for item previously in the box
				boxToReturn.value = null;
                break;
            }
        }

        // if there are no free textboxes, we create one
        if (boxToReturn == null)
        {
            // When no pooled box is free, this object is copied, given the template's width and
            // added to the pool.
            newPopup = Instantiate(gameObject);
            boxToReturn = newPopup.GetComponent<DialogBox>();
			boxToReturn.setWidth(getWidth());
            pool.Add(boxToReturn);
        }

        if (theParent != null)
        {
            boxToReturn.activateDialogBox(theParent);
        }
        return boxToReturn;
    }

    // this can be used when setting up textboxes in the scene - activates the textbox in the scene hierarchy
    public void activateDialogBox(Transform theParent)
    {
        gameObject.transform.SetParent(theParent.transform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        gameObject.SetActive(true);

        handler.forceStart();
        // Clearing through setText also resets the builder and ends any animation left from
        // earlier use.
        setText(string.Empty);
    }

    public void finishCalled() 
	{
        if (completionAfterAnimation != null)
		{
            // The stored completion is cleared before it is called, so a second call, including
            // one made from inside the callback, does nothing.
            System.Action callback = completionAfterAnimation;
            completionAfterAnimation = null;
            callback();    
		}
	}

    public void doCallback(string arg)
    {
        // Handles arguments from the <callback> tags made in playText. "textspeed:2" raises
        // changeTeletypeSpeed with 2, and an unparsable speed becomes 1. Any other command is sent
        // to doChunk on the next frame.
        string[] pieces = arg.Split(':');
        string command = pieces[0].Trim();
        string value = string.Empty;
        
        if (pieces.Length > 1)
        {
            value = pieces[1].Trim();
        }
        else
        {
            command = command.Trim();
        }

        if (command.ToLower() == "textspeed")
        {
            float speed;
            if (!float.TryParse(value, out speed)) speed = 1;
            changeTeletypeSpeed.Invoke(speed);
        }
        else
        {
            BBAnimationHelper.playOnNextFrame(this, delegate()
            {
                Dictionary<string,object> chunk = new Dictionary<string,object>();
                chunk["type"] = command;
                chunk["value"] = value;
                chunk["inline"] = true;
                
				if (  !MercuryMouseActions.doChunk( command, chunk ) )
				{
					Debug.LogWarning( "WARNING, unrecognised inline command: " + command + " -- " +  value );
				}
            });
        }
	}
}
