/*
 * Plays a string as individually animated letters. The attached DynamicFontSizeSpriteText stays
 * hidden and lays out the whole string. SetText places one child letter (a Text2D with its own
 * SpriteText) at the insertion point of each non-space character, reusing and growing a list of
 * letters. PlayAnimation then lets LateUpdate reveal and animate one letter every
 * waitBeetweenLetters real seconds. Each letter's completion event counts down _waitingToFinish;
 * at zero OnAnimationEnd fires, and waitBeforePooling seconds later the whole object is handled
 * per poolMethod. SetText must run before PlayAnimation, since the letters and their count come
 * from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(DynamicFontSizeSpriteText))]
public class LetterByLetterSpriteText : MonoBehaviour {
	/// <summary>
	/// Raised once every letter placed by the last SetText has finished animating.
	/// </summary>
	public Action OnAnimationEnd;

	/// <summary>
	/// Raised from LateUpdate once every letter has been started, which is before they finish.
	/// </summary>
	public Action OnSpawnFinished;

	private DynamicFontSizeSpriteText _spriteTextToCalculate;
	
	/// <summary>
	/// Reused across SetText calls and only grows; only the first _lettersToAnimate entries hold
	/// the current text.
	/// </summary>
	private List<Text2D> _letters = new List<Text2D> ();
	
	/// <summary>
	/// Applied to this whole object after the animation ends; each letter itself gets
	/// PoolMethod.None.
	/// </summary>
	public Text2D.PoolMethod poolMethod = Text2D.PoolMethod.DisableOnly;
	
	/// <summary>
	/// Seconds of real time (Time.realtimeSinceStartup), so the time scale does not slow the
	/// letters' start.
	/// </summary>
	public float waitBeetweenLetters = 0.2f;
	public float waitBeforePooling = 1f;
	
	public bool preloadLetters = true;
	public int preloadAmount = 10;
	/// <summary>
	/// Handed to a letter only when CreateNewLetter builds it.
	/// </summary>
	[SerializeField]
	public EZTransition[] animations;
	
	private Transform _transform;
	
	private string[] _animationArray;
	
	/// <summary>
	/// During SetText this is the index of the next letter slot to fill; afterwards it is the
	/// number of letters whose animation has not completed yet.
	/// </summary>
	private int _waitingToFinish = 0;
	/// <summary>
	/// Zero means no letter has started in the current play, which also blocks pooling in
	/// LateUpdate.
	/// </summary>
	private float _lastLetterStarted = 0;
	private int _currentLetterIndex;
	/// <summary>
	/// Real time when the last letter finished; zero means the letters have not finished.
	/// </summary>
	private float _readyToPool = 0;
	
	/// <summary>
	/// True only while letters are still being started; _isPlaying stays true until all have
	/// finished.
	/// </summary>
	private bool _isPlayingInternal;
	
	private bool _isPlaying;
	
	public bool IsPlaying{
		get { return _isPlaying; }	
	}
	
	public Vector2 PositionFromGui{
		set {
			// Places the object at a fixed depth of 5 in front of the UI camera.
			_transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(value.x, value.y, 5f));
		}
	}
	public Vector3 PositionFromMainToGui{
		set {
			_transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(
				GalvoTix.CameraManager.MainCamera.WorldToScreenPoint(value));
			// Overrides the converted depth with a fixed z of 97.
			_transform.position = new Vector3(_transform.position.x, _transform.position.y, 97f);
		}
	}

	void Awake(){
		_spriteTextToCalculate = GetComponent<DynamicFontSizeSpriteText>();
		// Kept hidden, because it only measures and lays out the text.
		_spriteTextToCalculate.Hide(true);
		
		_transform = transform;
		
		if(preloadLetters && preloadAmount > 0){
			for(int i = 0; i < preloadAmount; i++){
				_letters.Add(CreateNewLetter());
				_letters[i].GetComponent<SpriteText>().Hide(true);
			}
		}
	}
	
	public void SetCharSpacing(float spacing){
		_spriteTextToCalculate.CharacterSpacing = spacing;
	}
	
	/// <summary>
	/// Set when size, anchor or alignment change, so the next SetText reapplies these to every
	/// letter sprite.
	/// </summary>
	private bool _isDirty;
	public void SetCharSize(float size){
		_spriteTextToCalculate.SetCharacterSize(size);
		_isDirty = true;
	}
	
	public void SetAnchor(SpriteText.Anchor_Pos anchor){
		_spriteTextToCalculate.SetAnchor(anchor);
		_isDirty = true;
	}
	
	public void SetAlignment(SpriteText.Alignment_Type align){
		_spriteTextToCalculate.SetAlignment(align);
		_isDirty = true;
	}
	
	public void SetText(string text, float spacing, float size){
		SetCharSpacing(spacing);
		SetCharSize(size);
		
		SetText(text);
	}
	
	private int _lettersToAnimate;
	
	public void SetColor(Color color){
		for(int i = 0; i < _lettersToAnimate; i++){
			_letters[i].SetColor(color);
		}
	}
	
	/// <summary>
	/// Creates letters as needed when fewer were preloaded.
	/// </summary>
	public void SetText(string text){
		for(int i = 0; i < _letters.Count; i++){
			_letters[i].StopAllAnimations();
		}
		
		_waitingToFinish = 0;
		
		SpriteText spriteTextHelper;
		
		// Read before the text is assigned because assigning it may change the size; a change
		// forces every letter to take the new size.
		float charSize = _spriteTextToCalculate.characterSize;
		
		_spriteTextToCalculate.Text = text;
		
		if(!charSize.Equals(_spriteTextToCalculate.characterSize)){
			_isDirty = true;
		}
		
		Vector3 pos = Vector3.zero;
		// Starts at the full length and drops by one per space, so letters are created as needed
		// for the non-space characters met so far. Example: "A B" on an empty list adds one letter
		// at 'A', drops maxCount to 2 at the space and adds a second letter at 'B'.
		int maxCount = text.Length;
		
		if(_letters.Count > 0){
			spriteTextHelper = _letters[0].GetComponent<SpriteText>();
		}
		
		float halfWidth = 0;
		for(int i = 0; i < text.Length; i++){
		
			// Spaces get no letter object but still take width in the layout, so the letters after
			// them land past the gap.
			if(!text[i].Equals(' ')){
				if(_letters.Count < maxCount){
					_letters.Add(CreateNewLetter());
				}
				
				spriteTextHelper = _letters[_waitingToFinish].GetComponent<SpriteText>();
				// CreateNewLetter leaves SpriteText disabled, so this branch does the one-time
				// setup of font, this object's shared material, color tag parsing and camera.
				if(!spriteTextHelper.enabled){
					spriteTextHelper.CharacterSpacing = _spriteTextToCalculate.characterSpacing;
					spriteTextHelper.SetFont(_spriteTextToCalculate.font, renderer.sharedMaterial);
					spriteTextHelper.parseColorTags = _spriteTextToCalculate.parseColorTags;
					spriteTextHelper.removeUnsupportedCharacters = false;
					spriteTextHelper.SetCamera(_spriteTextToCalculate.RenderCamera);
				}
				
				// MiddleLeft anchoring with left alignment makes a letter's position its left
				// edge, matching the insertion point.
				if(_isDirty || !spriteTextHelper.enabled){
					spriteTextHelper.SetCharacterSize(_spriteTextToCalculate.characterSize);
					spriteTextHelper.SetAnchor(SpriteText.Anchor_Pos.MiddleLeft);
					spriteTextHelper.SetAlignment(SpriteText.Alignment_Type.Left);
				}
				
				spriteTextHelper.Hide(true);
				spriteTextHelper.Text = text[i].ToString();
				
				// Example: a width of 0.8 and a spacing of 0.5 give 0.8 × 0.5 / 2 = 0.2.
				halfWidth = spriteTextHelper.TotalWidth * (1f-spriteTextHelper.characterSpacing) / 2f;
				
				_letters[_waitingToFinish].transform.rotation = Quaternion.identity;
				pos = _spriteTextToCalculate.GetInsertionPointPos(i);
				
				// The first letter sits exactly on its insertion point, and later letters move
				// left by halfWidth. All of them use the layout text's y, so they share one row.
				if(_waitingToFinish == 0){
					_letters[_waitingToFinish].transform.position = new Vector3(pos.x, _spriteTextToCalculate.transform.position.y, pos.z);
				} else {
					_letters[_waitingToFinish].transform.position = new Vector3(pos.x-halfWidth, _spriteTextToCalculate.transform.position.y, pos.z);
				}
				
				
				_waitingToFinish++;
			} else {
				maxCount--;
			}
		}
		
		// _waitingToFinish now counts the letters placed and becomes the countdown for their
		// completion events.
		_lettersToAnimate = _waitingToFinish;
		_isDirty = false;
		
		// Letters left over from a longer earlier text are hidden.
		if(_lettersToAnimate < _letters.Count){
			for(int i = _lettersToAnimate; i < _letters.Count; i++){
				_letters[i].Hide(true);
			}
		}
	}
	
	/// <summary>
	/// Builds a letter child named by its list index, on this object's layer. PoolMethod.None keeps
	/// the letter from pooling itself, and the disabled SpriteText marks it for setup in SetText.
	/// </summary>
	private Text2D CreateNewLetter(){
		GameObject letter = new GameObject(_letters.Count.ToString());
		letter.transform.parent = _transform;
		letter.layer = gameObject.layer;
		letter.AddComponent<MeshFilter>();
		letter.AddComponent<SpriteText>();
		letter.AddComponent<Text2D>();
		
		letter.GetComponent<Text2D>().SetAnimations(animations, true);
		letter.GetComponent<Text2D>().poolMethod = Text2D.PoolMethod.None;
		letter.GetComponent<Text2D>().OnAnimationCompleted += OnLetterAnimationCompleted;
		
		letter.GetComponent<SpriteText>().enabled = false;
		
		letter.renderer.castShadows = false;
		letter.renderer.receiveShadows = false;
		
		return letter.GetComponent<Text2D>();
	}
	
	/// <summary>
	/// Resets the counters. With _lastLetterStarted at zero, the first letter normally starts on
	/// the next LateUpdate. The same animation names go to every letter.
	/// </summary>
	public void PlayAnimation(params string[] anim){
		
		_currentLetterIndex = 0;
		_lastLetterStarted = 0;
		_readyToPool = 0;
		_animationArray = anim;
		
		_isPlayingInternal = true;
		
		_isPlaying = true;
	}
	
	private void LateUpdate(){
		if(_isPlayingInternal){
			// Example: a wait of 0.2 with three letters starts them about 0.2 s apart; one more
			// wait later OnSpawnFinished fires and starting stops.
			if((Time.realtimeSinceStartup - _lastLetterStarted) > waitBeetweenLetters){
				
				if(_currentLetterIndex < _lettersToAnimate){
					_letters[_currentLetterIndex].Hide(false);
					_letters[_currentLetterIndex].PlayAnimation(_animationArray);
					
					_lastLetterStarted = Time.realtimeSinceStartup;
					_currentLetterIndex++;
				} else {
					if(OnSpawnFinished != null){
						OnSpawnFinished();
					}
					
					_isPlayingInternal = false;
				}
				
			}	
		} else {
			// Runs only after every letter has finished, in a play that started at least one
			// letter.
			if(_readyToPool > 0 && _lastLetterStarted > 0){
				if(Time.realtimeSinceStartup - _readyToPool > waitBeforePooling){
					// Cleared first so that pooling happens once per play.
					_lastLetterStarted = 0;
					_readyToPool = 0;
					switch(poolMethod){
						case Text2D.PoolMethod.RecycleAndDisable:
							GalvoTix.Pool.Recycle(gameObject);
							break;
						case Text2D.PoolMethod.RecycleAndMove:
							GalvoTix.Pool.RecycleSoft(gameObject);
							_transform.position = new Vector3(100f, 100f, 100f);
							break;
						case Text2D.PoolMethod.DisableOnly:
							gameObject.SetActive(false);
							break;
						// Hide and None leave the object as it is.
						case Text2D.PoolMethod.Hide:
							break;
						case Text2D.PoolMethod.None:
							break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Each letter's completion event lands here. The last one ends playback, stamps the time for
	/// pooling and raises OnAnimationEnd.
	/// </summary>
	private void OnLetterAnimationCompleted(){
		_waitingToFinish--;
		if(_waitingToFinish == 0){
			_isPlayingInternal = false;
			_isPlaying = false;
			_readyToPool = Time.realtimeSinceStartup;
			
			if(OnAnimationEnd != null){
				OnAnimationEnd();
			}
		}
	}
}
