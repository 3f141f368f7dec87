/*
 * Paints every vertex of this object's mesh a single color: Start applies initialColor, and
 * setColor can change it later.
 */
using UnityEngine;

public class MeshTranslucencyController : MonoBehaviour {

    public Color initialColor = Color.red;
    MeshFilter meshFilter;
    Color[] colors;

    void Start()
    {
        meshFilter = GetComponent<MeshFilter>();
        Mesh theMesh = meshFilter.mesh;
        colors = theMesh.colors;

        // A mesh with no vertex colors, or a mismatched count, gets a fresh array sized to its
        // vertices.
        if (colors.Length != theMesh.vertexCount)
        {
            colors = new Color[theMesh.vertexCount];
        }

        setColor(initialColor);
    }

    /// <summary>
    /// Needs Start to have run first, since meshFilter and colors are set there.
    /// </summary>
    public void setColor(Color c)
    {
        for (int m = 0; m < colors.Length; m++)
        {
            colors[m] = c;
        }

        Mesh theMesh = meshFilter.mesh;
        theMesh.colors = colors;
    }

	// Update is called once per frame
	void Update () {
	
	}
}
