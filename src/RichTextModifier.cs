using UnityEngine;
using System.Collections.Generic;

// Base of the effects a RichTextComponent runs over its text (typing, pulse, shake, wave...).
// A modifier sits beside its RichTextComponent and registers with it while enabled.
// The component calls, per rebuild: OnPreParse, TryProcessMarkupTag for each tag, OnPreRebuild,
// OnPreBuildCharacter / OnBuildCharacter per character, OnPostRebuild; then per drawn quad
// ProcessCharacter (for the markup the character is inside) and PostProcessCharacter, and PostProcessAll.
[RequireComponent( typeof( RichTextComponent ) )]
public abstract class RichTextModifier : MonoBehaviour
{
	public enum ProcessCharacterResult
	{
		Ignore,			// no opinion: the character is built as it would be otherwise
		AddQuad,		// build the character's quad
		DontAddQuad,	// leave the character's quad out
	}

	// The component this modifier works on
	protected RichTextComponent RichTextComponent
	{
		get
		{
			// Cached after the first lookup. Unity's == null also holds for a destroyed component,
			// so the lookup then runs again.
			if( m_RichTextComponent == null )
			{
				m_RichTextComponent = GetComponent<RichTextComponent>();
			}
			return m_RichTextComponent;
		}
	}

	// True when the text must be rebuilt every frame (the component then calls UpdateModifier)
	public virtual bool IsAnimated
	{
		get { return false; }
	}

	public virtual bool CanAnimateInEditor
	{
		// False by default: a subclass opts in to animating while the application isn't playing.
		get { return false; }
	}

	// Seconds that pass for this modifier this frame
	public virtual float DeltaTime
	{
		// Outside play mode unscaled time is used, so Time.timeScale has no effect on the editor
		// preview.
		get { return InEditor ? Time.unscaledDeltaTime : Time.deltaTime; }
	}

	protected bool InEditor
	{
		get { return !Application.isPlaying; }
	}

	// Seconds of animation so far (DeltaTime added up by UpdateModifier, while not paused)
	protected float AnimationTime
	{
		get { return m_AnimationTime; }
	}

	public bool IsPaused
	{
		get { return m_IsPaused; }
		set { m_IsPaused = value; }
	}

	public virtual void ResetAnimation()
	{
		m_AnimationTime = 0.0f;
	}

	public virtual void UpdateModifier()
	{
		// While paused, AnimationTime stays put. ResetAnimation sets it back to zero but leaves
		// the pause state as it is.
		if( !m_IsPaused )
		{
			m_AnimationTime += DeltaTime;
		}
	}

	protected virtual void OnEnable()
	{
		RichTextComponent.AddModifier( this );
	}

	protected virtual void OnDisable()
	{
		// During teardown the component may already be destroyed, and then there is nothing to
		// unregister from.
		if( RichTextComponent != null )
		{
			RichTextComponent.RemoveModifier( this );
		}
	}

	// Before the text is parsed for markup
	public virtual void OnPreParse()
	{
	}

	// Before the characters are laid out again
	public virtual void OnPreRebuild()
	{
	}

	// After all characters are laid out
	public virtual void OnPostRebuild()
	{
	}

	// True when this modifier handles the tag (it may push a RichTextMarkupInfo for the tag's characters)
	public virtual bool TryProcessMarkupTag( RichTextParser.Tag tag )
	{
		return false;
	}

	// Each character as it is laid out; shouldAdd tells whether it would be drawn
	public virtual ProcessCharacterResult OnPreBuildCharacter( int characterIndex, char character, bool shouldAdd, RichTextComponent.TextStateInfo stateInfo )
	{
		// The defaults keep every character's quad. Only ProcessCharacter defaults to leaving the
		// choice to others.
		return ProcessCharacterResult.AddQuad;
	}

	// Each drawn character inside markup of this modifier, as it is laid out
	public virtual ProcessCharacterResult OnBuildCharacter( int characterIndex, char character, RichTextMarkupInfo markupInfo, UIVertex[] quad, RichTextComponent.TextStateInfo stateInfo, RichTextComponent.StrippedLine line, float blockTopY )
	{
		return ProcessCharacterResult.AddQuad;
	}

	// Each character inside markup of this modifier, as the mesh is filled
	public virtual ProcessCharacterResult ProcessCharacter( int characterIndex, RichTextMarkupInfo markupInfo, UIVertex[] quad )
	{
		return ProcessCharacterResult.Ignore;
	}

	// Each character that is drawn, last
	public virtual void PostProcessCharacter( int characterIndex, UIVertex[] quad )
	{
	}

	// All character quads of the mesh, once they are processed
	public virtual void PostProcessAll( List<UIVertex[]> quads )
	{
	}

	private RichTextComponent m_RichTextComponent;
	private float m_AnimationTime;
	private bool m_IsPaused;
}
