/*
 * Asset of named sprites; FindSprite returns the first entry whose name matches exactly, or null
 * if none does.
 */
using UnityEngine;

public class RichTextImageCollection : ScriptableObject
{
	[System.Serializable]
	class ImageDefinition
	{
		public string m_Name;
		public Sprite m_Sprite;
	};

	public Sprite FindSprite( string name )
	{
		foreach( var defn in m_Images )
		{
			if( defn.m_Name == name )
			{
				return defn.m_Sprite;
			}
		}
		return null;
	}

	[SerializeField]
	private ImageDefinition[] m_Images;
}
