/*
 * Renders UI text whose rich-text tags are interpreted by registered RichTextModifier objects and
 * can draw inline images as well as glyphs. Text goes through UpdateTextIfNeeded:
 * UpdateStrippedText parses the tags into m_StrippedText plus one TextStateInfo per character, and
 * BuildBlocks lays that text out into one or more BlockInfo blocks of per-character quads.
 * OnPopulateMesh then turns the stored block quads into final vertices, giving modifiers a chance
 * to move or hide each one. Image quads are grouped by material in SpriteMesh objects, and
 * UpdateGeometry and UpdateMaterial add them as extra submeshes and materials. m_Building makes
 * nested build calls return at once, and m_GeometryDirty requests a relayout without a re-parse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using System.Collections.Generic;

public class RichTextComponent : Text
{
	private enum HorizontalAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	};

	private enum VerticalAlignment
	{
		Upper = 0,
		Middle = 1,
		Lower = 2,
	};

	/// <summary>
	/// Collects the quads drawn with one material. CreateMesh packs them through a single static
	/// VertexHelper shared by all instances and cleared on each call.
	/// </summary>
	private class SpriteMesh
	{
		public SpriteMesh()
		{
		}

		public void AddQuad( UIVertex[] verts )
		{
			m_Quads.AddRange( verts );
		}

		public Mesh CreateMesh()
		{
			s_VertexHelper.Clear();

			// Callers add four vertices per quad, so the count stays a multiple of four as
			// GetRange needs.
			for( int i = 0; i < m_Quads.Count; i += 4 )
			{
				s_VertexHelper.AddUIVertexQuad( m_Quads.GetRange( i, 4 ).ToArray() );
			}

			Mesh mesh = new Mesh();
			s_VertexHelper.FillMesh( mesh );
			return mesh;
		}
		
		public void Clear()
		{
			m_Quads.Clear();
		}

		private static readonly VertexHelper s_VertexHelper = new VertexHelper();

		private List<UIVertex> m_Quads = new List<UIVertex>();
	}

	/// <summary>
	/// A run of laid-out lines with an optional line limit or minimum height and optional left and
	/// right padding. It can only be built through the factory methods.
	/// </summary>
	public class BlockInfo
	{
		private BlockInfo() {}

		public int NumberLines
		{
			get { return m_NumberLines; }
		}

		public TextGenerator TextGenerator
		{
			get { return m_TextGenerator; }
		}

		public StrippedLine[] StrippedLines
		{
			get { return m_StrippedLines; }
		}

		public UIVertex[] Verts
		{
			get { return m_Verts; }
		}

		public bool IgnoreLayout
		{
			get { return m_IgnoreLayout; }
		}

		public float TopY
		{
			get { return m_TopY; }
		}

		public float Height
		{
			get 
			{ 
				// The sum of the laid-out line heights, each scaled by lineSpacing, in pixels.
				float height = 0.0f;
				if( m_StrippedLines != null )
				{
					foreach( var line in m_StrippedLines )
					{
						height += line.Height * m_TextComponent.lineSpacing;
					}
				}

				// Check if we're setting the height explicitly
				if( m_NumberLines >= 0 )
				{
					// A fontSize of 0 keeps the font's own size (scale 1).
					float scale = ( m_TextComponent.fontSize != 0 ) ? ( (float)m_TextComponent.fontSize / (float)m_TextComponent.font.fontSize ) : 1.0f;
					height = Mathf.Max( height, m_NumberLines * m_TextComponent.font.lineHeight * scale * m_TextComponent.lineSpacing * m_TextComponent.pixelsPerUnit );
				}

				return height; 
			}
		}

		public float HeightMinusOverhang
		{
			get 
			{
				// Subtracts the part of one line that lies below the font's ascent. For example,
				// lineHeight 16, ascent 12, scale 1 and spacing 1 remove 4 pixels (times
				// pixelsPerUnit).
				float scale = ( m_TextComponent.fontSize != 0 ) ? ( (float)m_TextComponent.fontSize / (float)m_TextComponent.font.fontSize ) : 1.0f;
				float lineHeight = m_TextComponent.font.lineHeight * m_TextComponent.lineSpacing * scale;
				float fontAscent = m_TextComponent.font.ascent * scale;
				return Height - ( lineHeight - fontAscent ) * m_TextComponent.pixelsPerUnit; 
			}
		}

		public float PaddingLeft
		{
			get 
			{ 
				// In line-aspect mode the stored value multiplies HeightMinusOverhang, so the
				// padding grows with the block. For example, 1.0 on a block measuring 60 gives 60.
				return m_UseLineAspect ? HeightMinusOverhang * m_PaddingLeft : m_PaddingLeft;
			}
		}
	
		public float PaddingRight
		{
			get 
			{ 
				return m_UseLineAspect ? HeightMinusOverhang * m_PaddingRight : m_PaddingRight;
			}
		}

		/// <summary>
		/// Padding is taken in pixels as given.
		/// </summary>
		public static BlockInfo CreateWithPadding( RichTextComponent textComponent, int numberLines, float paddingLeft, float paddingRight )
		{
			BlockInfo blockInfo = new BlockInfo();
			blockInfo.m_TextComponent = textComponent;
			blockInfo.m_NumberLines = numberLines;
			blockInfo.m_UseLineAspect = false;
			blockInfo.m_PaddingLeft = paddingLeft;
			blockInfo.m_PaddingRight = paddingRight;
			return blockInfo;
		}
		
		public static BlockInfo CreateUsingLineAspect( RichTextComponent textComponent, int numberLines, float paddingAspectLeft, float paddingAspectRight )
		{
			BlockInfo blockInfo = new BlockInfo();
			blockInfo.m_TextComponent = textComponent;
			blockInfo.m_NumberLines = numberLines;
			blockInfo.m_UseLineAspect = true;
			blockInfo.m_PaddingLeft = paddingAspectLeft;
			blockInfo.m_PaddingRight = paddingAspectRight;
			return blockInfo;
		}

		/// <summary>
		/// The default of -1 lines sets no minimum height, and BuildBlocks applies no line limit
		/// because it only checks NumberLines &gt; 0. Padding stays 0.
		/// </summary>
		public static BlockInfo Create( RichTextComponent textComponent, int numberLines = -1 )
		{
			BlockInfo blockInfo = new BlockInfo();
			blockInfo.m_TextComponent = textComponent;
			blockInfo.m_NumberLines = numberLines;
			return blockInfo;
		}

		/// <summary>
		/// Called by BuildBlocks once the block has emitted quads. topY is the block's vertical
		/// offset in pixels: zero or negative, being minus the height of the earlier blocks.
		/// </summary>
		public void SetLines( TextGenerator textGenerator, StrippedLine[] lines, UIVertex[] verts, float topY )
		{
			m_Verts = verts;
			m_TopY = topY;
			m_TextGenerator = textGenerator;
			m_StrippedLines = lines;
		}

		public void SetIgnoreLayout( bool ignoreLayout )
		{
			m_IgnoreLayout = ignoreLayout;
		}

		private UIVertex[] m_Verts;
		private StrippedLine[] m_StrippedLines;
		private TextGenerator m_TextGenerator;
		private bool m_IgnoreLayout;
		private float m_TopY;
		private RichTextComponent m_TextComponent;
		private int m_NumberLines = 0;
		private bool m_UseLineAspect = false;
		private float m_PaddingLeft = 0;
		private float m_PaddingRight = 0;
	}

	/// <summary>
	/// One laid-out line. TextStateInfos holds one entry per emitted quad, in emission order, and
	/// may contain null entries. BuildBlocks sets EndIndex to the last processed index of the
	/// block's substring.
	/// </summary>
	public struct StrippedLine
	{
		public List<TextStateInfo> TextStateInfos;
		public int StartIndex;
		public int EndIndex;
		public float TopY;
		public float Height;

	}

	/// <summary>
	/// A snapshot of the markup stack shared by a run of characters. Enumerating a Stack yields the
	/// top first, so the innermost tag's info comes first and FindMarkupInfo returns the innermost
	/// match.
	/// </summary>
	public class TextStateInfo
	{
		private List<RichTextMarkupInfo> m_MarkupInfos;

		public TextStateInfo( Stack<RichTextMarkupInfo> stack )
		{
			m_MarkupInfos = new List<RichTextMarkupInfo>( stack );
		}

		public List<RichTextMarkupInfo> MarkupInfos
		{
			get { return m_MarkupInfos; }
		}

		public T FindMarkupInfo<T>() where T : RichTextMarkupInfo
		{
			foreach( var info in m_MarkupInfos )
			{
				T match = info as T;
				if( match != null )
				{
					return match;
				}
			}

			return null;
		}
	}

	public override string text
	{
		get { return base.text; }
		set
		{
			// Assigning the same string does nothing, which avoids a re-parse and a layout
			// rebuild.
			if( value != base.text )
			{
				OnSetText( value );
				base.text = value;
			}
		}
	}

	public override float preferredWidth
	{
		get
		{
			// Lays out first so the value is current. It is stored in pixels and returned in
			// units.
			UpdateTextIfNeeded();
			return m_PreferredTextWidth / pixelsPerUnit;
		}
	}

	public override float preferredHeight
	{
		get
		{
			UpdateTextIfNeeded();
			return m_PreferredTextHeight / pixelsPerUnit;
		}
	}

	public int NumberCharacters
	{
		get { return m_TotalNumberCharacters; }
	}

	public void AddModifier( RichTextModifier modifier )
	{
		// Duplicates are ignored. Resetting m_RecentText makes UpdateTextIfNeeded see changed text
		// and re-parse with the new modifier set, unless the text itself is empty.
		if( !m_TextModifiers.Contains( modifier ) )
		{
			m_TextModifiers.Add( modifier );
			m_RecentText = string.Empty;
			SetAllDirty();
		}
	}

	public void RemoveModifier( RichTextModifier modifier )
	{
		if( m_TextModifiers.Remove( modifier ) )
		{
			m_RecentText = string.Empty;
			SetAllDirty();
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Clears m_Building so later builds are not skipped, then forces a full rebuild.
		m_Building = false;
		SetAllDirty();
	}
	
	private void Update()
	{
		// Requests a rebuild every frame while the text differs from what was last parsed or any
		// animated modifier is registered. Animated modifiers only advance in play mode, or when
		// m_EditorSelected is set and the modifier allows editor animation.
		bool isRebuildNeeded = ( text != m_RecentText );
		bool isGeometryDirty = false;
		foreach( RichTextModifier modifier in m_TextModifiers )
		{
			if( modifier.IsAnimated )
			{
				if( Application.isPlaying ||
					( m_EditorSelected && modifier.CanAnimateInEditor ) )
				{
					modifier.UpdateModifier();
					isGeometryDirty = true;
				}
				isRebuildNeeded = true;
			}
		}

		if( isRebuildNeeded )
		{
			SetVerticesDirty();
			SetMaterialDirty();
		}
	}

	public override void SetVerticesDirty()
	{
		// This flag makes UpdateTextIfNeeded re-run BuildBlocks even when the text is unchanged.
		m_GeometryDirty = true;
		base.SetVerticesDirty();
	}

	private void OnSetText( string newText )
	{
		// Immediately update text in case we're asked for size early on
		UpdateTextIfNeeded();

		// Mark layout for rebuild to account for new text size
		LayoutRebuilder.MarkLayoutForRebuild( rectTransform );	
	}

	private void UpdateTextIfNeeded()
	{
		// Changed text, or no build yet, means a full re-parse. A geometry-only change means a
		// relayout. Otherwise the cached blocks are kept.
		if( text != m_RecentText || m_Blocks == null )
		{
			UpdateStrippedText();
		}
		else if( m_GeometryDirty )
		{
			m_GeometryDirty = false;
			BuildBlocks();
		}
	}

	private void UpdateStrippedText()
	{
		if( m_Building )
		{
			return;
		}

		// Per-texture materials are destroyed and recreated on each re-parse.
		ClearMaterialsAndMeshes();

		m_CharacterInfos = new List<TextStateInfo>();
		m_MarkupInfoStack = new Stack<RichTextMarkupInfo>(); // Called for every text change not just rich text
		// Recorded before parsing so UpdateTextIfNeeded treats this text as current.
		m_RecentText = text;	
		foreach( var modifier in m_TextModifiers )
		{
			modifier.OnPreParse();
		}

		if( supportRichText )
		{
			Parse( text );
		}
		else
		{
			// m_CharacterInfos stays empty here, so BuildBlocks passes a null state for every
			// character and only OnPreBuildCharacter hooks see the text.
			m_StrippedText = text;
		}

		BuildBlocks();
	}

	// This does the non-trivial work of building up our geometry
	private void BuildBlocks()
	{
		if( m_Building )
		{
			return;
		}

		m_Building = true;
		m_GeometryDirty = false;

		foreach( var modifier in m_TextModifiers )
		{
			modifier.OnPreRebuild();
		}

		if( m_Materials == null )
		{
			m_Materials = new Dictionary<Texture2D, Material>();
		}
		// Sprite meshes are rebuilt on each layout, while materials persist, keyed by texture,
		// until the next re-parse.
		m_SpriteMeshes = new Dictionary<Material, SpriteMesh>();
	
		// Split our text into blocks (usually one or zero). 
		// This allows us to support advanced stuff like floating images and padding
		// 
		// Note that it would be easier if we could just make floating blocks in
		// from the outset, but that would break as we rebuild our blocks at every layout phrase,
		// because we don't choose the start/end of each block, 
		// the TextGenerator does based on each blocks allowance on each line.
		// (allowance changes based on text layout order)

		m_Blocks = new List<BlockInfo>();
		// Layout starts with one block that has no limit. Modifiers, or a line limit, append more
		// blocks with AddBlock while characters are processed.
		m_Blocks.Add( BlockInfo.Create( this ) );
		m_TotalNumberCharacters = 0;
		m_PreferredTextWidth = 0.0f;
		m_PreferredTextHeight = 0.0f;

		Vector2 pivotOffset = Text.GetTextAnchorPivot( alignment );	
		// Moves generator coordinates so y is measured from the top of the rect, in pixels. For
		// example, pivot y 0.5, height 100 and pixelsPerUnit 1 give 50.
		float topOffsetY = ( 1.0f - rectTransform.pivot.y ) * rectTransform.rect.height * pixelsPerUnit;
		float preferredHeightOffset = 0.0f;
		m_PreferredTextHeight = 0.0f;

		int lastStartCharacter = 0;
		BlockInfo prevBlock = null;
		
		// Runs once per block: each pass lays out the text from lastStartCharacter onward and
		// stops when a pass appends no new block.
		while( prevBlock != m_Blocks[ m_Blocks.Count - 1 ] )
		{
			prevBlock = m_Blocks[ m_Blocks.Count - 1 ];

			var strippedLines = new List<StrippedLine>();

			var vertices = new List<UIVertex>();

			// Padding is kept in pixels and converted to units before it narrows the wrapping
			// width.
			float totalPadding = prevBlock.PaddingLeft + prevBlock.PaddingRight;
			Vector2 extents = rectTransform.rect.size;
			extents.x -= totalPadding / pixelsPerUnit;
			extents.y -= preferredHeightOffset / pixelsPerUnit;

			TextGenerator textGenerator = new TextGenerator();
			var subString = lastStartCharacter < m_StrippedText.Length ? m_StrippedText.Substring( lastStartCharacter ) : string.Empty;
			// The preferred width is the widest unconstrained layout of any block's remaining
			// text, plus that block's padding.
			m_PreferredTextWidth = Mathf.Max( m_PreferredTextWidth, textGenerator.GetPreferredWidth( subString, GetGenerationSettings( Vector2.zero ) ) + prevBlock.PaddingLeft + prevBlock.PaddingRight );
			var generateSettings = GetGenerationSettings( extents );
			// Overflow keeps lines below the rect from being dropped, because block height is
			// computed from the lines themselves.
			generateSettings.verticalOverflow = VerticalWrapMode.Overflow;

			// Indent first line in block, if needed
			if( prevBlock.PaddingLeft > 0.0f )
			{
				HorizontalAlignment h;
				VerticalAlignment v;
				BreakdownAlignment( alignment, out h, out v );

				generateSettings.textAnchor = RebuildAlignment( HorizontalAlignment.Left, v );
				generateSettings.pivot = new Vector2( 0.0f, generateSettings.pivot.y );
			}
			
			textGenerator.Populate( subString, generateSettings );

			bool allCharsFound = false;
			int numberChars = 0;
			int charactersPrinted = 0;
			bool startLineTopSet = false;
			float startLineTop = 0.0f;
			for( int i = 0; i < textGenerator.lineCount && !allCharsFound; ++i )
			{
				StrippedLine strippedLine = new StrippedLine();
				strippedLine.StartIndex = textGenerator.lines[i].startCharIdx;
				// A provisional exclusive end: the next line's start, or characterCount for the
				// last line.
				strippedLine.EndIndex = ( i < textGenerator.lineCount - 1 ) ? textGenerator.lines[i+1].startCharIdx : textGenerator.characterCount;
				strippedLine.Height = textGenerator.lines[i].height;
				strippedLine.TopY = textGenerator.lines[ i ].topY + preferredHeightOffset;
				strippedLine.TextStateInfos = new List<TextStateInfo>();

				if( !startLineTopSet )
				{
					startLineTopSet = true;
					// Subtracting the first line's top from every vertex puts the block's top at
					// 0, so BlockInfo.TopY alone positions the block.
					startLineTop = textGenerator.lines[ i ].topY;
				}

				for( charactersPrinted = strippedLine.StartIndex; charactersPrinted < strippedLine.EndIndex && !allCharsFound; ++charactersPrinted )
				{
					// Generator indexes past the substring read as '\0'.
					char character = ( charactersPrinted < subString.Length ) ? subString[charactersPrinted] : '\0';
					bool isVisibleChar = textGenerator.characters[charactersPrinted].charWidth > 0.0f;

					// Maps the substring index back to m_StrippedText to look up that character's
					// markup state.
					int currentCharacter = lastStartCharacter + charactersPrinted;
					TextStateInfo stateInfo = currentCharacter < m_CharacterInfos.Count ? m_CharacterInfos[currentCharacter] : null;

					UIVertex[] quad = new UIVertex[4];
					for( int j = 0; j < 4; ++j )
					{
						// The generator stores four vertices per character.
						int index = charactersPrinted * 4 + j;
						quad[j] = textGenerator.verts[index];
						quad[j].position.y += topOffsetY;
						quad[j].position.y -= startLineTop;
					}

					// Tell our modifiers we're about to process a character
					// If they return false then skip this character (don't add a quad)
					foreach( var modifier in m_TextModifiers )
					{
						// Any modifier returning DontAddQuad hides the character. The index passed
						// is the count of quads emitted so far, not a text position.
						isVisibleChar &= ( modifier.OnPreBuildCharacter( m_TotalNumberCharacters, character, isVisibleChar, stateInfo ) != RichTextModifier.ProcessCharacterResult.DontAddQuad );
					}

					if( isVisibleChar && stateInfo != null )
					{
						// Pass our 4 quads representing our character through our modifiers
						foreach( var state in stateInfo.MarkupInfos )
						{
							// Update our quads
							isVisibleChar &= ( state.ParentModifier.OnBuildCharacter( m_TotalNumberCharacters, character, state, quad, stateInfo, strippedLine, preferredHeightOffset ) == RichTextModifier.ProcessCharacterResult.AddQuad );
						}
					}

					// Hidden and zero-width characters add neither a quad nor a TextStateInfos
					// entry, which keeps the two index-aligned for OnPopulateMesh.
					if( isVisibleChar )
					{
						vertices.AddRange( quad );
						strippedLine.TextStateInfos.Add( stateInfo );
						m_TotalNumberCharacters++;
						numberChars++;
					}

					// If a block has ended, we restart our loop with different blocks
					if( m_Blocks.Count > 0 && m_Blocks[ m_Blocks.Count - 1 ] != prevBlock )
					{
						allCharsFound = true;
					}
				}

				// The loop leaves charactersPrinted one past the last processed character, so
				// EndIndex becomes that character's index.
				strippedLine.EndIndex = charactersPrinted - 1;

				// If only a certain number of lines are allowed for this block
				if( prevBlock.NumberLines > 0 && i >= prevBlock.NumberLines - 1 )
				{
					allCharsFound = true;

					// Flow text to the next block
					AddBlock( BlockInfo.Create( this ) );
				}

				// The line that ends a block is kept only if it emitted a quad. All other lines
				// are kept.
				if( !allCharsFound || strippedLine.TextStateInfos.Count > 0 )
				{
					strippedLines.Add( strippedLine );
				}
			}

			// charactersPrinted is one past the last processed character of the substring, so this
			// moves lastStartCharacter to the first unprocessed character. For example, a last
			// index of 9 adds 10.
			lastStartCharacter += charactersPrinted;

			// A block that emitted nothing keeps null StrippedLines, adds no height and is skipped
			// in OnPopulateMesh.
			if( numberChars > 0 && strippedLines.Count > 0 )
			{
				prevBlock.SetLines( textGenerator, strippedLines.ToArray(), vertices.ToArray(), preferredHeightOffset );

				// IgnoreLayout blocks neither push later blocks down nor count toward the
				// preferred height.
				if( !prevBlock.IgnoreLayout )
				{
					preferredHeightOffset -= prevBlock.Height;
					m_PreferredTextHeight += prevBlock.Height;
				}
			}
		}

		foreach( var modifier in m_TextModifiers )
		{
			modifier.OnPostRebuild();
		}

		m_Building = false;
	}

	private void Parse( string originalText )
	{
		// Parse the text looking for any rich-text tags
		RichTextParser.Element[] elements = RichTextParser.Parse( originalText );

		// Strip out tags and track which tags match what text, store all tags on RichTextTag class. 
		if( elements != null )
		{
			// Parsed text is rebuilt piece by piece by AppendProcessedText, in element order.
			m_StrippedText = string.Empty;
			foreach( var element in elements )
			{
				ParseElement( element );
			}
		}
		else
		{
			m_StrippedText = originalText;
		}
	}

	private void ParseElement( RichTextParser.Element element )
	{
		// A Tag is claimed by the first modifier whose TryProcessMarkupTag returns true. Its
		// children are parsed under any markup info that modifier pushed, and that info is popped
		// afterwards.
		RichTextParser.Tag tag = element as RichTextParser.Tag;

		// We always want to process our text first in case we're an end tag
		if( tag != null )
		{
			foreach( var modifier in m_TextModifiers )
			{
				if( modifier.TryProcessMarkupTag( tag ) )
				{
					foreach( var childElement in tag.Children )
					{
						ParseElement( childElement );
					}

					// This modifier might've returned true but not have actually added any markupinfo
					if( m_MarkupInfoStack.Count > 0 && m_MarkupInfoStack.Peek() != null )
					{
						// Checking the owner stops a modifier that claimed the tag but pushed
						// nothing from popping an outer tag's info.
						if( m_MarkupInfoStack.Peek().ParentModifier == modifier )
						{
							// We've processed children and it's one of ours, so we need to pop it off
							PopMarkupInfo();
						}
					}
					return;
				}
			}

			// Unclaimed tags are kept as literal text: the opening text, the children, and then
			// the closing text unless the tag is empty.
			AppendProcessedText( tag.UnparsedText );
			foreach( var childElement in tag.Children )
			{
				ParseElement( childElement );
			}
			
			if( !tag.Empty )
			{
				AppendProcessedText( tag.CloseTagUnparsed );
			}
		}
		else
		{
			AppendProcessedText( element.GetFullUnparsedText() );
		}
	}

	public void AppendProcessedText( string text )
	{
		// Add our text and create an initial block to hold it
		// This can be modified later during building

		m_StrippedText += text;

		// All characters of this run share one snapshot, and one entry is added per character, so
		// m_CharacterInfos stays index-aligned with m_StrippedText.
		TextStateInfo stateInfo = new TextStateInfo( m_MarkupInfoStack );
		for( int i = 0; i < text.Length; i++ )
		{
			m_CharacterInfos.Add( stateInfo );
		}
	}

	public void AddBlock( BlockInfo block )
	{
		m_Blocks.Add( block );
	}

	public void PushMarkupInfo( RichTextMarkupInfo info )
	{
		m_MarkupInfoStack.Push( info );
	}

	public void PopMarkupInfo()
	{
		m_MarkupInfoStack.Pop();
	}

	/// <summary>
	/// Quads are grouped per material. Only characterIndex &gt;= 0 gives modifiers their
	/// PostProcessCharacter call; the default of -1 skips it.
	/// </summary>
	public void AddQuad( Material material, UIVertex[] verts, int characterIndex = -1 )
	{
		if( !m_SpriteMeshes.ContainsKey( material ) )
		{
			m_SpriteMeshes.Add( material, new SpriteMesh() );
		}

		// Final chance for modifiers to change our geometery
		if( characterIndex >= 0 )
		{
			foreach( var modifier in m_TextModifiers )
			{
				modifier.PostProcessCharacter( characterIndex, verts );
			}
		}
		m_SpriteMeshes[ material ].AddQuad( verts );
	}

	public void AddImageQuad( Texture2D image, UIVertex[] verts, int characterIndex = -1 )
	{
		AddQuad( GetOrCreateMaterialForTexture( image ), verts, characterIndex );
	}

	public void AddImageRect( Texture2D image, Rect rect, Rect uvs, Color color, int characterIndex = -1 )
	{
		UIVertex[] quad = new UIVertex[4];
		// Corners run top-left, top-right, bottom-right, bottom-left, with matching UV corners.
		quad[0].position = new Vector3( rect.xMin, rect.yMax, 0 );
		quad[1].position = new Vector3( rect.xMax, rect.yMax, 0 );
		quad[2].position = new Vector3( rect.xMax, rect.yMin, 0 );
		quad[3].position = new Vector3( rect.xMin, rect.yMin, 0 );

		quad[0].uv0 = new Vector2( uvs.xMin, uvs.yMax );
		quad[1].uv0 = new Vector2( uvs.xMax, uvs.yMax );
		quad[2].uv0 = new Vector2( uvs.xMax, uvs.yMin );
		quad[3].uv0 = new Vector2( uvs.xMin, uvs.yMin );

		quad[0].color = color;
		quad[1].color = color;
		quad[2].color = color;
		quad[3].color = color;

		AddImageQuad( image, quad, characterIndex );
	}

	public void AddSpriteRect( Sprite sprite, Rect rect, Color color, int characterIndex = -1 )
	{
		// DataUtility.GetInnerUV gives the sprite's UV bounds as (xMin, yMin, xMax, yMax) within
		// its texture.
		Vector4 uvs = DataUtility.GetInnerUV( sprite );
		AddImageRect( sprite.texture, rect, Rect.MinMaxRect( uvs.x, uvs.y, uvs.z, uvs.w ), color, characterIndex );
	}

	private Material GetOrCreateMaterialForTexture( Texture2D image )
	{
		// One material per texture, cloned from m_InlineSpriteMaterial with materialForRendering's
		// properties copied in and the image bound to _SpriteTex. It needs m_Materials, which is
		// created in BuildBlocks.
		if( !m_Materials.ContainsKey( image ) )
		{
			Material mat = new Material( m_InlineSpriteMaterial );
			mat.CopyPropertiesFromMaterial( materialForRendering );
			mat.SetTexture( "_SpriteTex", image );
			m_Materials.Add( image, mat );
			return mat;
		}
		return m_Materials[ image ];
	}

	protected override void OnPopulateMesh( VertexHelper toFill )
	{
		// Without a font, toFill is left untouched.
		if( font == null )
		{
			return;
		}

		toFill.Clear();

		// Immediately update stripped text (in case our main object changed)
		UpdateTextIfNeeded();
		// Sprite quads are emptied here, and the modifier calls below refill them for this pass.
		ClearMeshes();

		Rect rect = rectTransform.rect;
		Vector2 pivotOffset = Text.GetTextAnchorPivot( alignment );
		Vector2 textOrigin = Vector2.zero;
		// The rect corner matching the alignment is snapped to pixels, and that snapping offset is
		// applied to every vertex.
		textOrigin.x = ( pivotOffset.x == 1.0f ) ? rect.xMax : rect.xMin;
		textOrigin.y = ( pivotOffset.y == 0.0f ) ? rect.yMin : rect.yMax;
		Vector2 pixelAdjust = ( PixelAdjustPoint( textOrigin ) - textOrigin );

		int characterCount = 0;
		int lineCount = 0;
		float pixelUnitPerInch = 1.0f / pixelsPerUnit;

		HorizontalAlignment horizontalAlignment;
		VerticalAlignment verticalAlignment;
		BreakdownAlignment( alignment, out horizontalAlignment, out verticalAlignment );
		float vertPadding = 0.0f;
		// Blocks are laid out from the top, so Middle moves the text down by half the unused
		// height and Lower by all of it. For example, a rect height of 100, a preferred height of
		// 40 and pixelsPerUnit 1 give -30 or -60.
		if( verticalAlignment == VerticalAlignment.Middle )
		{
			vertPadding = -( rect.height - m_PreferredTextHeight * pixelUnitPerInch ) * 0.5f;
		}
		else if( verticalAlignment == VerticalAlignment.Lower )
		{
			vertPadding = -( rect.height - m_PreferredTextHeight * pixelUnitPerInch );
		}

		List<UIVertex[]> verts_ = new List<UIVertex[]>();
		List<UIVertex[]> finalVerts_ = new List<UIVertex[]>();

		foreach( var block in m_Blocks )
		{
			float horizontalOffset = 0.0f;
			if( block.PaddingLeft > 0.0f )
			{
				// Moves a padded block from the pivot to the rect's left edge plus the padding.
				// For example, width 200, pivot x 0.5 and 20 pixels of padding give -80.
				horizontalOffset = -( rectTransform.rect.size.x * rectTransform.pivot.x ) + block.PaddingLeft * pixelUnitPerInch;
			}

			int quadCount = 0;
			int numberLines = ( block.TextGenerator != null ) ? block.TextGenerator.lineCount : 0;
			if( block.StrippedLines == null )
			{
				continue;
			}

			// quadCount walks block.Verts across all lines, because each TextStateInfos entry
			// matches one stored quad in order.
			foreach( StrippedLine line in block.StrippedLines )
			{
				int numberChars = 0;
				for( int i = 0; i < line.TextStateInfos.Count; ++i )
				{
					UIVertex[] quad = new UIVertex[4];
					for( int j = 0; j < 4; ++j )
					{
						int index = quadCount * 4 + j;
						UIVertex v = block.Verts[index];

						// Set any parent translation
						v.position.y += block.TopY;

						// The block offset is added in pixels, before conversion to units. The
						// offsets added afterwards are already in units.
						v.position *= pixelUnitPerInch;

						v.position.x += horizontalOffset + pixelAdjust.x;
						v.position.y += pixelAdjust.y + vertPadding;

						quad[j] = v;
					}

					// verts_ holds every quad, including hidden ones, for PostProcessAll. Because
					// the arrays are shared, edits made there also reach the quads in finalVerts_.
					verts_.Add( quad );

					bool dontAddQuad = false;
					if( line.TextStateInfos[ i ] != null )
					{
						foreach( var state in line.TextStateInfos[ i ].MarkupInfos )
						{
							if( state.ParentModifier.ProcessCharacter( characterCount, state, quad ) == RichTextModifier.ProcessCharacterResult.DontAddQuad )
							{
								dontAddQuad = true;
							}
						}
					}

					if( !dontAddQuad )
					{
						foreach( var modifier in m_TextModifiers )
						{
							modifier.PostProcessCharacter( characterCount, quad );
						}

						finalVerts_.Add( quad );
					}

					// Counts every stored quad, hidden or not, so the index matches the one
					// BuildBlocks passed for that quad.
					characterCount++;
					numberChars++;
					quadCount++;
				}

				if( numberChars > 0 )
				{
					lineCount++;
				}
			}
		}

		foreach( var modifier in m_TextModifiers )
		{
			modifier.PostProcessAll( verts_ );
		}

		foreach( var quad in finalVerts_ )
		{
			toFill.AddUIVertexQuad( quad );
		}

		// Make sure to account for any layout changes we've just made
		LayoutRebuilder.MarkLayoutForRebuild( rectTransform );
	}

	private void ClearMeshes()
	{
		if( m_SpriteMeshes != null )
		{
			foreach( var mesh in m_SpriteMeshes.Values )
			{
				mesh.Clear();
			}
		}
	}

	private void ClearMaterialsAndMeshes()
	{
		// m_Materials and m_SpriteMeshes are both created in BuildBlocks, so a non-null
		// m_Materials means m_SpriteMeshes is set too.
		if( m_Materials != null )
		{
			ClearMeshes();
			m_SpriteMeshes.Clear();

			foreach( var material in m_Materials )
			{
				DestroyImmediate( material.Value );
			}
			m_Materials.Clear();
		}
	}

	private Mesh FinalizeMesh( Mesh mesh )
	{
		// The text mesh becomes submesh 0, and up to 8 sprite meshes follow as separate submeshes,
		// in the same dictionary order UpdateMaterial uses for materials.
		List<CombineInstance> combinedMeshes = new List<CombineInstance>();
		combinedMeshes.Add( new CombineInstance()
			{
				mesh = mesh,
				subMeshIndex = 0
			} );

		List<Mesh> meshes = new List<Mesh>();
		int subMeshCount = 0;
		foreach( var smesh in m_SpriteMeshes.Values )
		{
			Mesh newMesh = smesh.CreateMesh();
			meshes.Add( newMesh );
			combinedMeshes.Add( new CombineInstance()
				{
					mesh = newMesh
				} );

			if( ++subMeshCount >= 8 )
			{
				break;
			}
		}
		
		Mesh combinedMesh = new Mesh();
		// mergeSubMeshes false keeps one submesh per material, and useMatrices false leaves
		// positions unchanged.
		combinedMesh.CombineMeshes( combinedMeshes.ToArray(), false, false );

		foreach( var m in meshes )
		{
			// The per-material meshes are only needed for the combine step.
			DestroyImmediate( m );
		}
		
		return combinedMesh;
	}

	protected override void UpdateGeometry()
	{
		// Set before the base call so the OnPopulateMesh it triggers lays the text out again.
		m_GeometryDirty = true; // Forces us to rebuild stripped lines etc

		base.UpdateGeometry();

		// Without an inline sprite material, no sprite submeshes or materials are added.
		if( m_InlineSpriteMaterial )
		{
			Mesh combinedMesh = FinalizeMesh( workerMesh );
			canvasRenderer.SetMesh( combinedMesh );
			DestroyImmediate( combinedMesh );
		}
	}
	
	protected override void UpdateMaterial()
	{
		base.UpdateMaterial();

		if( m_InlineSpriteMaterial )
		{
			// Needs to be called after texture is updated as CanvasRenderer checks material hash
			int materialIndex = 0;
			foreach( var material in m_SpriteMeshes.Keys )
			{
				// Each sprite material is appended after the base materials, one slot per submesh,
				// capped at 8 like FinalizeMesh.
				int index = canvasRenderer.materialCount;
				canvasRenderer.materialCount = canvasRenderer.materialCount + 1;
				canvasRenderer.SetMaterial( material, index );

				if( ++materialIndex >= 8 )
				{
					break;
				}
			}
		}
	}

	protected override void OnRectTransformDimensionsChange()
	{
		// A size change alters wrapping, so the blocks must be laid out again.
		m_GeometryDirty = true;
		base.OnRectTransformDimensionsChange();
	}

	private void BreakdownAlignment( TextAnchor textAnchor, out HorizontalAlignment horizontal, out VerticalAlignment vertical )
	{
		// Any anchor outside the Left and Center columns counts as Right, and any outside the
		// Upper and Middle rows counts as Lower.
		if( textAnchor == TextAnchor.UpperLeft || textAnchor == TextAnchor.MiddleLeft || textAnchor == TextAnchor.LowerLeft )
		{
			horizontal = HorizontalAlignment.Left;
		}
		else if( textAnchor == TextAnchor.UpperCenter || textAnchor == TextAnchor.MiddleCenter || textAnchor == TextAnchor.LowerCenter )
		{
			horizontal = HorizontalAlignment.Center;
		}
		else 
		{
			horizontal = HorizontalAlignment.Right;
		}

		if( textAnchor == TextAnchor.UpperLeft || textAnchor == TextAnchor.UpperCenter || textAnchor == TextAnchor.UpperRight )
		{
			vertical = VerticalAlignment.Upper;
		}
		else if( textAnchor == TextAnchor.MiddleLeft || textAnchor == TextAnchor.MiddleCenter || textAnchor == TextAnchor.MiddleRight )
		{
			vertical = VerticalAlignment.Middle;
		}
		else
		{
			vertical = VerticalAlignment.Lower;
		}
	}

	/// <summary>
	/// The inverse of BreakdownAlignment.
	/// </summary>
	private TextAnchor RebuildAlignment( HorizontalAlignment horizontal, VerticalAlignment vertical )
	{
		if( vertical == VerticalAlignment.Upper )
		{
			if( horizontal == HorizontalAlignment.Left )
			{
				return TextAnchor.UpperLeft;
			}
			else if( horizontal == HorizontalAlignment.Center )
			{
				return TextAnchor.UpperCenter;
			}
			else 
			{
				return TextAnchor.UpperRight;
			}
		}
		else if( vertical == VerticalAlignment.Middle )
		{
			if( horizontal == HorizontalAlignment.Left )
			{
				return TextAnchor.MiddleLeft;
			}
			else if( horizontal == HorizontalAlignment.Center )
			{
				return TextAnchor.MiddleCenter;
			}
			else 
			{
				return TextAnchor.MiddleRight;
			}
		}
		else
		{
			if( horizontal == HorizontalAlignment.Left )
			{
				return TextAnchor.LowerLeft;
			}
			else if( horizontal == HorizontalAlignment.Center )
			{
				return TextAnchor.LowerCenter;
			}
			else 
			{
				return TextAnchor.LowerRight;
			}
		}
	}

	[SerializeField]
	private Material m_InlineSpriteMaterial;

	/// <summary>
	/// Hooks are called in registration order.
	/// </summary>
	private List<RichTextModifier> m_TextModifiers = new List<RichTextModifier>();
	private Dictionary<Texture2D, Material> m_Materials;
	private Dictionary<Material, SpriteMesh> m_SpriteMeshes;

	private Stack<RichTextMarkupInfo> m_MarkupInfoStack;
	private List<TextStateInfo> m_CharacterInfos;
	/// <summary>
	/// Null until the first build, which UpdateTextIfNeeded uses to force a full build.
	/// </summary>
	private List<BlockInfo> m_Blocks;
	int m_NumberLinesDrawn;

	/// <summary>
	/// The count of quads emitted by the last build, exposed as NumberCharacters.
	/// </summary>
	private int m_TotalNumberCharacters;

	/// <summary>
	/// Both values are in pixels and divided by pixelsPerUnit when read.
	/// </summary>
	private float m_PreferredTextWidth;
	private float m_PreferredTextHeight;
	private bool m_Building;
	private bool m_EditorSelected;

	private string m_StrippedText = string.Empty;
	/// <summary>
	/// The text last parsed. It is compared with text to detect changes.
	/// </summary>
	private string m_RecentText = string.Empty;

	private bool m_GeometryDirty = true;
}
