/*
 * On enable, if the theme has changed since it was last applied, sets every vertex color of this
 * object's mesh instance to the color entry indexed by the theme's enum value.
 */
using UnityEngine;

public class SetColorByTheme : MonoBehaviour {
	private LevelManager.Theme _previosTheme = LevelManager.Theme.None;
	public Color32[] color = new Color32[4];
	
	void OnEnable () {
		if(_previosTheme != GalvoTix.Level.CurrentTheme){
			_previosTheme = GalvoTix.Level.CurrentTheme;
			
			Mesh mesh = GetComponent<MeshFilter>().mesh;
			Vector3[] vertices = mesh.vertices;
			Color32[] colors= new Color32[vertices.Length];
			
			for (int i=0; i<colors.Length; i++) {
		        colors[i] = color[(int)_previosTheme];
		    }
				
			mesh.colors32 = colors;
		}
	}
}
