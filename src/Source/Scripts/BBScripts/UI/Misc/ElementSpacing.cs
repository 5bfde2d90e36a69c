using System;

// Distances from an element's centre to its edges (RelativeSizeFitter.getEdges): up and right >= 0, down and left <= 0.
[Serializable]
public class ElementSpacing
{
	public float up;
	public float down;
	public float left;
	public float right;
}
