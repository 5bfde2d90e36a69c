/// <summary>
/// Records which modifier claimed a parsed tag; ParentModifier routes per-character build and mesh
/// callbacks back to that modifier.
/// </summary>
public class RichTextMarkupInfo
{
	private RichTextParser.Tag m_Tag;
	private RichTextModifier m_Modifier;

	public RichTextMarkupInfo( RichTextModifier modifier, RichTextParser.Tag tag )
	{
		m_Modifier = modifier;
		m_Tag = tag;
	}

	public RichTextModifier ParentModifier
	{
		get { return m_Modifier; }
	}
	
	public virtual bool ShouldAddCharacter
	{
		get { return true; }
	}
}
