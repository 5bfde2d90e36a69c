using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// Splits rich text into plain text runs and markup tags: <name>, <name=value>, <name attr=value ...>, closed by </name>,
// or empty (self-closing) when written <name/>, <name=value/>. A tag that is never closed holds the rest of its parent.
// Anything that isn't a well-formed tag (a lone '<', a stray closing tag) stays text.
public static class RichTextParser
{
	public class Element
	{
		private string m_Text;

		protected Element()
		{
		}

		public Element( string text )
		{
			m_Text = text;
		}

		public virtual string GetFullUnparsedText()
		{
			return m_Text;
		}
	}

	public class Tag : Element
	{
		private string m_Name;
		private string m_Value;
		private bool m_Empty;
		private string m_UnparsedText;
		/// <summary>
		/// Empty rather than null, so GetFullUnparsedText of a tag that is never closed appends
		/// nothing.
		/// </summary>
		private string m_CloseTagUnparsed = string.Empty;
		private List<Element> m_Children = new List<Element>();
		private Dictionary<string, string> m_Attributes = new Dictionary<string, string>();

		public string Name
		{
			get { return m_Name; }
		}

		// The value written straight after the name (<name=value>), quotes removed; null when there is none
		public string Value
		{
			get { return m_Value; }
		}

		// Self-closing (<name/>): no children and no closing tag
		public bool Empty
		{
			get { return m_Empty; }
		}

		public IEnumerable<Element> Children
		{
			get { return m_Children; }
		}

		// The opening tag as written, e.g. <color=#ff0000>
		public string UnparsedText
		{
			get { return m_UnparsedText; }
		}

		// The closing tag as written, e.g. </color>; empty when the tag is empty or never closed
		public string CloseTagUnparsed
		{
			get { return m_CloseTagUnparsed; }
		}

		/// <summary>
		/// Gives back the source exactly: opening tag, children and closing tag as written,
		/// whitespace and quotes included.
		/// </summary>
		public override string GetFullUnparsedText()
		{
			StringBuilder builder = new StringBuilder( m_UnparsedText );
			foreach( var child in m_Children )
			{
				builder.Append( child.GetFullUnparsedText() );
			}
			builder.Append( m_CloseTagUnparsed );
			return builder.ToString();
		}

		// An attribute converted to T (name null = the tag's own value); null when absent or not a T
		public T? TryGetAttribute<T>( string name ) where T : struct
		{
			string text;
			// An attribute written without '=' is stored as an empty string, which fails
			// conversion below and so also gives null.
			if( !TryGetAttribute( name, out text ) || text == null )
			{
				return null;
			}

			try
			{
				if( typeof( T ).IsEnum )
				{
					return (T)Enum.Parse( typeof( T ), text, true );
				}
				// Invariant culture, so "1.5" reads as one and a half whatever the device's
				// locale.
				return (T)Convert.ChangeType( text, typeof( T ), CultureInfo.InvariantCulture );
			}
			catch( Exception )
			{
				return null;
			}
		}

		// An attribute as written (name null = the tag's own value); false when the tag doesn't have it
		public bool TryGetAttribute( string name, out string value )
		{
			if( name == null )
			{
				value = m_Value;
				return m_Value != null;
			}
			return m_Attributes.TryGetValue( name, out value );
		}

		// Reads a tag starting at text[start] == '<'; null when it isn't one. end = index after '>'.
		internal static Tag TryRead( string text, int start, out int end, out bool isClosing )
		{
			end = start;
			isClosing = false;
			int i = start + 1;
			if( i < text.Length && text[i] == '/' )
			{
				isClosing = true;
				i++;
			}

			int nameStart = i;
			while( i < text.Length && ( char.IsLetterOrDigit( text[i] ) || text[i] == '_' || text[i] == '-' ) )
			{
				i++;
			}
			// The name must start with a letter, so "< b>" or "<1>" stays text.
			if( i == nameStart || !char.IsLetter( text[nameStart] ) )
			{
				return null;
			}

			Tag tag = new Tag();
			tag.m_Name = text.Substring( nameStart, i - nameStart );

			if( isClosing )
			{
				while( i < text.Length && char.IsWhiteSpace( text[i] ) )
				{
					i++;
				}
				// Only whitespace may follow a closing tag's name, so "</b x>" isn't a tag.
				if( i >= text.Length || text[i] != '>' )
				{
					return null;
				}
				end = i + 1;
				tag.m_UnparsedText = text.Substring( start, end - start );
				return tag;
			}

			if( i < text.Length && text[i] == '=' )
			{
				i++;
				if( !ReadValue( text, ref i, out tag.m_Value ) )
				{
					return null;
				}
			}

			while( true )
			{
				while( i < text.Length && char.IsWhiteSpace( text[i] ) )
				{
					i++;
				}
				// A '<' before the end rejects the tag. In "<b <i>" the first part stays text and
				// <i> is read as a tag.
				if( i >= text.Length || text[i] == '<' )
				{
					return null;
				}
				if( text[i] == '>' )
				{
					end = i + 1;
					break;
				}
				// A '/' not directly followed by '>' leaves an empty attribute name below and
				// rejects the tag.
				if( text[i] == '/' && i + 1 < text.Length && text[i + 1] == '>' )
				{
					tag.m_Empty = true;
					end = i + 2;
					break;
				}

				int attributeStart = i;
				while( i < text.Length && !char.IsWhiteSpace( text[i] ) && text[i] != '=' && text[i] != '>' && text[i] != '/' && text[i] != '<' )
				{
					i++;
				}
				if( i == attributeStart )
				{
					return null;
				}
				string attributeName = text.Substring( attributeStart, i - attributeStart );
				string attributeValue = string.Empty;
				if( i < text.Length && text[i] == '=' )
				{
					i++;
					if( !ReadValue( text, ref i, out attributeValue ) )
					{
						return null;
					}
				}
				// A repeated attribute keeps its last value.
				tag.m_Attributes[ attributeName ] = attributeValue;
			}

			tag.m_UnparsedText = text.Substring( start, end - start );
			return tag;
		}

		// A quoted value, or an unquoted one up to whitespace, '>' or "/>"
		private static bool ReadValue( string text, ref int i, out string value )
		{
			value = null;
			if( i < text.Length && ( text[i] == '"' || text[i] == '\'' ) )
			{
				char quote = text[i];
				// A quoted value runs to the next matching quote with no escapes, and may hold
				// spaces, '<' and '>'.
				int close = text.IndexOf( quote, i + 1 );
				if( close < 0 )
				{
					return false;
				}
				value = text.Substring( i + 1, close - i - 1 );
				i = close + 1;
				return true;
			}

			int valueStart = i;
			// An unquoted '/' is kept unless it closes the tag: in <a=x/y/> the value is "x/y".
			while( i < text.Length && !char.IsWhiteSpace( text[i] ) && text[i] != '>' && text[i] != '<' &&
				!( text[i] == '/' && i + 1 < text.Length && text[i + 1] == '>' ) )
			{
				i++;
			}
			value = text.Substring( valueStart, i - valueStart );
			return true;
		}

		internal void AddChild( Element element )
		{
			m_Children.Add( element );
		}

		internal void SetClosed( string closeTagUnparsed )
		{
			m_CloseTagUnparsed = closeTagUnparsed;
		}

		private Tag()
		{
		}
	}

	// The top-level elements of the text, or null when the text holds no markup at all
	public static Element[] Parse( string text )
	{
		if( string.IsNullOrEmpty( text ) )
		{
			return null;
		}

		List<Element> topLevel = new List<Element>();
		List<Tag> openTags = new List<Tag>();
		StringBuilder pending = new StringBuilder();
		bool foundTag = false;

		Action<Element> add = element =>
		{
			if( openTags.Count > 0 )
			{
				openTags[ openTags.Count - 1 ].AddChild( element );
			}
			else
			{
				topLevel.Add( element );
			}
		};
		Action flush = () =>
		{
			if( pending.Length > 0 )
			{
				add( new Element( pending.ToString() ) );
				pending.Length = 0;
			}
		};

		int i = 0;
		while( i < text.Length )
		{
			int end = i;
			bool isClosing = false;
			Tag tag = text[i] == '<' ? Tag.TryRead( text, i, out end, out isClosing ) : null;
			if( tag == null )
			{
				pending.Append( text[i] );
				i++;
				continue;
			}

			if( isClosing )
			{
				// Names compare case-sensitively. Closing a tag also ends every tag opened inside
				// it, and those keep an empty CloseTagUnparsed: "<b><i>x</b>" closes both.
				int open = openTags.FindLastIndex( t => t.Name == tag.Name );
				if( open < 0 )
				{
					// A closing tag with nothing to close is text
					pending.Append( text, i, end - i );
					i = end;
					continue;
				}
				// Flush first so the text before the closing tag lands inside the tag being
				// closed.
				flush();
				openTags[ open ].SetClosed( tag.UnparsedText );
				openTags.RemoveRange( open, openTags.Count - open );
			}
			else
			{
				flush();
				add( tag );
				foundTag = true;
				if( !tag.Empty )
				{
					openTags.Add( tag );
				}
			}
			i = end;
		}
		flush();

		// A text holding only stray closing tags also gives null.
		return foundTag ? topLevel.ToArray() : null;
	}
}
