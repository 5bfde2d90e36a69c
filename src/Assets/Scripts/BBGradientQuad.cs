/*
 * Builds a unit quad mesh in code with one vertex colour per corner, so a vertex-coloured material
 * shows a four-corner gradient. Awake caches the MeshFilter and Start builds the mesh. Each setter
 * changes the colour fields and rebuilds through updateColors, which refills the same Mesh object
 * and assigns it to the filter.
 */
using UnityEngine;

public class BBGradientQuad : MonoBehaviour {

	private Mesh theMesh;

	public Color colorA=Color.white;
	public Color colorB=Color.red;
	public Color colorC=Color.blue;
	public Color colorD=Color.green;

	private MeshFilter meshFilter;

	void Awake() {
	
		meshFilter = GetComponent<MeshFilter> ();

	}

	void Start () {

		updateColors ();

	}

	/// <summary>
	/// Reading meshFilter.mesh also stores that mesh in theMesh, so the next updateColors rebuilds
	/// it rather than creating a new one.
	/// </summary>
	public void dumpMeshVerts() {
	
		theMesh = meshFilter.mesh;

		for (int i = 0; i < theMesh.vertices.Length; i++) {
		
			Debug.Log ("vert: " + i + " " + theMesh.vertices [i]);
		
		}

		for (int i = 0; i < theMesh.GetIndices (0).Length; i++) {
		
			Debug.Log ("ind: " + i + " " + theMesh.GetIndices (0)[i]);
		}

		for (int i = 0; i < theMesh.uv.Length; i++) {
		
			Debug.Log ("uv: " + i + " " + theMesh.uv [i]);
		}

	}

	public void setSolidColor(Color solid) {
	
		colorA = solid;
		colorB = solid;
		colorC = solid;
		colorD = solid;

		updateColors ();
	}

	/// <summary>
	/// color1 lands on the two bottom corners and color2 on the two top corners, giving a vertical
	/// gradient in local space.
	/// </summary>
	public void setGradient(Color color1, Color color2) {
	
		colorA = color1;
		colorB = color1;
		colorC = color2;
		colorD = color2;

		updateColors ();

	}

	public void setAlpha(float alpha) {

		colorA.a = alpha;
		colorB.a = alpha;
		colorC.a = alpha;
		colorD.a = alpha;
		
		updateColors ();
		
	}

	public void updateColors() {

		// Awake is not run on inactive objects, so a setter called before activation fills the
		// filter reference here.
		if (meshFilter == null) {
			Awake();
		}

		if (theMesh == null) {
			theMesh = new Mesh();
		}

		theMesh.Clear();

		Vector3[] vertices  = new Vector3[4];

		vertices[0] = new Vector3(-0.5f,-0.5f,0);
		vertices[1] = new Vector3(0.5f,0.5f,0);
		vertices[2] = new Vector3(0.5f,-0.5f,0);
		vertices[3] = new Vector3(-0.5f,0.5f,0);



		theMesh.vertices = vertices;

		
		// create new colors array where the colors will be created.
		Color[] meshColors  = new Color[4];
		// The colours are mapped by position: A bottom-left, B bottom-right, C top-left, D
		// top-right.
		meshColors[0] = colorA;
		meshColors[2] = colorB;
		meshColors[3] = colorC;
		meshColors[1] = colorD;

		theMesh.colors = meshColors;

		// These are two triangles sharing the diagonal from vertex 0 (bottom-left) to vertex 1
		// (top-right).
		int[] newIndices = {0,1,2,1,0,3};

		Vector2[] newUVs = {  new Vector2(0f, 0f),
				new Vector2(1f, 1f),
				new Vector2(1f, 0f),
				new Vector2(0f, 1f) };

		theMesh.uv = newUVs;


		theMesh.SetIndices (newIndices, MeshTopology.Triangles, 0);

		theMesh.RecalculateBounds ();
		theMesh.RecalculateNormals ();

		meshFilter.mesh = theMesh;

	}
}
