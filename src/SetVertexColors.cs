/*
 * At Start, sets every vertex of this object's own mesh instance to one color, which is opaque
 * white by default.
 */
using UnityEngine;

public class SetVertexColors : MonoBehaviour {
	public Color32 color = new Color32(255,255,255,255);

	void Start(){
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = mesh.vertices;
		Color32[] colors= new Color32[vertices.Length];
		
		for (var i=0; i<colors.Length; i++) {
	        colors[i] = color;
	    }
			
		mesh.colors32 = colors;
	}
}
