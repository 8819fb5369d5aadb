/*
 * On each enable, if the theme has changed, sets the renderer's shared material to the entry of
 * materials indexed by the theme's enum value.
 */
using UnityEngine;

public class MaterialSwapper : MonoBehaviour {
	public Material[] materials;
	private LevelManager.Theme _previousTheme;
	private Renderer _renderer;
	
	void Awake(){
		_renderer = renderer;
	}
	
	void OnEnable () {
		if(GalvoTix.Level.CurrentTheme != _previousTheme){
			_previousTheme = GalvoTix.Level.CurrentTheme;
			
			_renderer.sharedMaterial = materials[(int)_previousTheme];
		}
	}
}
