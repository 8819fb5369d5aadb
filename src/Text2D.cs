using System;
using UnityEngine;

/// <summary>
/// Helper class for using animations on 2d text.
/// </summary>
public class Text2D : ExtendedMonoBehaviour
{

    /// <summary>
    /// Chosen by poolMethod and applied in LateUpdate once the last queued animation stops running.
    /// </summary>
    public enum PoolMethod
    {
        RecycleAndDisable,
        RecycleAndMove,
        DisableOnly,
        Hide,
        None
    }
    //animation will be played in given array order, usually you will give only one animation.
    private int[] _animationArray;
    /// <summary>
    /// Invoked after the pool action has run, so the object may already be recycled or disabled
    /// when handlers see it.
    /// </summary>
    public Action OnAnimationCompleted;
    #region Inspector exposed
    /// <summary>
    /// When the animations are completed, what should be done.
    /// </summary>
    public PoolMethod poolMethod = PoolMethod.RecycleAndDisable;
    /// <summary>
    /// All the animations that this text2d will have
    /// For example, animations[0] might be JumpInAnimation and animations[1] might be WaveAnim
    /// </summary>
    [SerializeField]
    public EZTransition[] animations;

    #endregion
    #region Private Properties
    public SpriteText _text;
    private Transform _transform;
    private Vector3 _initialScale;
    private Color _initialColor;
    private bool _isPlaying = false;
    private bool _isTransitionActive = false;
    private int _currentAnimIndex = 0;
    private string[] _animNameArray;
    private float _initialFontSize;

    #endregion

    #region Public Interactive Methods
    /// <summary>
    /// The internal text object, something like -1000-
    /// </summary>
    public SpriteText Text
    {
        get
        {
            return _text;
        }
    }
    /// <summary>
    /// if any animation is playing.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return _isPlaying;
        }
    }

    /// <summary>
    /// Gets the animation by given name.
    /// </summary>
    /// <returns>The animation instance</returns>
    /// <param name="animName">Animation name. same as inside dropdowns inside editor, and StopAnimation function in animation.</param>
    public EZTransition GetAnimationByName(string animName)
    {
        // Returns the first transition whose name matches exactly with an ordinal comparison, or
        // null if none does.
        for (int i = 0; i < animations.Length; i++)
        {
            if (string.Equals(animations[i].name, animName))
            {
                return animations[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the animation by its index inside animations array
    /// </summary>
    /// <returns>The animation instance</returns>
    /// <param name="animIndex">Animation Index.</param>
    public EZTransition GetAnimationByIndex(int animIndex)
    {
        // Only the upper bound is checked, so a negative index still throws.
        if (animIndex >= animations.Length)
        {
            return null;
        }
        return animations[animIndex];
    }

    /// <summary>
    /// Set position of text according to Screen coordinates.
    /// </summary>
    public Vector2 PositionFromGui
    {
        set
        {
            // A z of 5 puts the point five units in front of the UI camera.
            _transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(value.x, value.y, 5f));
        }
    }
    /// <summary>
    /// Set position of text according to world coordinates.
    /// </summary>
    public Vector3 PositionFromMainToGui
    {
        set
        {
            // This projects a world point seen by the main camera onto the same screen spot in the
            // UI camera. z is then forced to 97 so the depth does not depend on the main camera
            // distance.
            _transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(GalvoTix.CameraManager.MainCamera.WorldToScreenPoint(value));
            _transform.position = new Vector3(_transform.position.x, _transform.position.y, 97);
        }
    }
    #endregion

    #region Internal MonoBehaviour Methods
    void Awake()
    {
        _transform = transform;
        _initialScale = _transform.localScale;

        // Lookup order is the serialized field, then this object, then the first child only.
        if (_text == null)
        {
            _text = GetComponent<SpriteText>();
            if (_text == null)
            {
                if (_transform.childCount > 0)
                {
                    _text = _transform.GetChild(0).GetComponent<SpriteText>();
                }
            }
        }

        if (_text != null)
        {
            // These are captured once so ResetFontSize and PlayAnimation can restore them after
            // animations change them.
            _initialFontSize = _text.characterSize;
            _initialColor = _text.Color;
        }

        // This must run after _text is found, because fade sub-subjects are attached to the text
        // object.
        PrepareAnimations();

        // Colliders are removed from this object and its text so the floating text never receives
        // input.
        GameObject.Destroy(collider);

        if (_text)
        {
            GameObject.Destroy(_text.collider);
        }
    }

    /// <summary>
    /// Since we create duplicates of each object, we can't set children at the prefab. Each animation have to be created dynamically.
    /// This function prepares all animations including children controls.
    /// The problem with doing this inside the prefab is because we create each object by cloning. Since EZGUI accepts children via properties,
    /// only instantiated objects can have children.
    /// </summary>
    private void PrepareAnimations()
    {
        if(animations == null)
        {
            return;
        }
        // Every transition drives this game object. Fade types also need the text object as a
        // sub-subject.
        for (int a = 0; a < animations.Length; a++)
        {
            animations[a].MainSubject = gameObject;
            if (_text != null)
            {
                for (int i = 0; i < animations[a].animationTypes.Length; i++)
                {
                    switch (animations[a].animationTypes[i])
                    {
                        case EZAnimation.ANIM_TYPE.FadeMaterial:
                        case EZAnimation.ANIM_TYPE.FadeText:
                        case EZAnimation.ANIM_TYPE.FadeTextAlpha:
                            animations[a].AddSubSubject(_text.gameObject);
                            // Setting i past the end leaves the loop, so the text is added at most
                            // once per transition even when several fade types are listed.
                            i = 999;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the animation array.
    /// you should be given the number of animations and their properties as parameter.
    /// Useful when copying animation properties.
    /// </summary>
    /// <param name="anims">Array of animations</param>
    /// <param name="copy">if true creates a clone animation</param>
    public void SetAnimations(EZTransition[] anims, bool copy = true)
    {
        if (copy)
        {
            // The copy gets new AnimParams objects, but the animationTypes array is shared with
            // the source.
            animations = new EZTransition[anims.Length];
            for (int i = 0; i < anims.Length; i++)
            {
                animations[i] = new EZTransition(anims[i].name);
                animations[i].initialized = true;
                animations[i].animationTypes = anims[i].animationTypes;
                animations[i].animParams = new AnimParams[anims[i].animParams.Length];
                for (int k = 0; k < animations[i].animParams.Length; k++)
                {
                    animations[i].animParams[k] = new AnimParams(null);
                    animations[i].animParams[k].Copy(anims[i].animParams[k]);
                }
            }
        }
        else
        {
            animations = anims;
        }
        // Rebinds the transitions to this object, because copied or shared ones may still target
        // another object.
        PrepareAnimations();
    }

    /// <summary>
    /// Hide the text2d Object.
    /// </summary>
    public void Hide(bool tf)
    {
        if (_text)
        {
            _text.Hide(tf);
        }
    }

    /// <summary>
    /// Sets the width of the maximum.
    /// Useful for setting maximum width for centered texts. avoids unwanted stretching, etc.
    /// Please send zero after you are done with mex width.
    /// </summary>
    /// <param name="maximumWidth">Maximum width.</param>
    /// <param name="maxWidthInPixels">If set to <c>true</c> max width in pixels.</param>
    public void SetMaximumWidth(float maximumWidth, bool maxWidthInPixels)
    {
        _text.maxWidthInPixels = maxWidthInPixels;
        _text.SetMaxWidth(maximumWidth);
    }

    /// <summary>
    /// Reset the maximum width of the text. use it after you play your animations with text that has max width.
    /// </summary>
    public void ResetMaximumWidth()
    {
        _text.SetMaxWidth(0);
    }

    /// <summary>
    /// Sets the size of the font. considers current scale.
    /// </summary>
    /// <param name="size">Size.</param>
    public void SetFontSize(float size)
    {
        _text.SetCharacterSize(size);
    }

    /// <summary>
    /// Resets the size of the text. initial size will be based on scale of the object.
    /// </summary>
    public void ResetFontSize()
    {
        SetFontSize(_initialFontSize);
    }

    /// <summary>
    /// Resets the scale. Sometimes text can be modified through out animations. Use it to restore initial scale when you are done.
    /// </summary>
    public void ResetScale()
    {
        _transform.localScale = _initialScale;
    }

    /// <summary>
    /// Sets a temporary initial scale for this text object, nice for scaling down complete animation.
    /// use it directly after PlayAnimation. If animation is not playing it really doesnt matter since it resets when you plays it again.
    /// </summary>
    /// <param name="newInitialScale">New (temporary) initial scale.</param>
    public void SetScale(Vector3 newInitialScale)
    {
        // This becomes the scale that PlayAnimation and ResetScale restore, not only the current
        // scale.
        _initialScale = newInitialScale;
        _transform.localScale = _initialScale;
    }

    /// <summary>
    /// Sets the text.
    /// this will change the string inside the text object created inside the prefab -1000-
    /// </summary>
    /// <param name="content">the text to set</param>
    public void SetText(string content)
    {
        _text.Text = content;
    }

    /// <summary>
    /// Sets the color of the Text2D.
    /// </summary>
    /// <param name="color">Color.</param>
    public void SetColor(Color color)
    {
        // The colour is also stored as the initial colour, so later PlayAnimation calls start from
        // it.
        _initialColor = color;
        _text.SetColor(color);
    }

    /// <summary>
    /// Resets the color of the text to white.
    /// If you have activated a color animation, when the animation is complete its color stays same. Call this function to restore the color.
    /// </summary>
    public void ResetColor()
    {
        SetColor(Color.white);
    }

    /// <summary>
    /// Plays the animation. If none is given its gonna play first animation inside "animations" array. 
    /// This might be an overkill, but i wanted to be able to Play multiple animations on the same text2d. So instead of just sending
    /// index you have to send animation names like "JumpInAnimation_1". as param[0], and "TestWave_2" param[1]
    /// so its going to play JumpInAnimation_1, and then TestWave_2.
    /// </summary>
    /// <param name="anim">Animation name in order to play.</param>
    public void PlayAnimation(params string[] anim)
    {
        // Stopping first uses the previous _animationArray, so it must run before that array is
        // reused or reallocated.
        StopAllAnimations();

        if (anim.Length == 0)
        {
            anim = new[] { animations[0].name };
        }

        // The index array is reused when the count matches, which avoids allocating on every play.
        if (_animationArray == null || _animationArray.Length != anim.Length)
        {
            _animationArray = new int[anim.Length];
        }

        for (int i = 0; i < anim.Length; i++)
        {
            // Names are mapped to indices once here, and LateUpdate then works with indices only.
            for (int k = 0; k < animations.Length; k++)
            {
                if (animations[k].name.Equals(anim[i]))
                {
                    _animationArray[i] = k;
                    break;
                }
            }
        }
        //if text exist put back the color back to what it was when its initialized
        if (_text)
        {
            _text.SetColor(_initialColor);
        }
        //reset local scale and rotation
        _transform.localScale = _initialScale;
        _transform.rotation = Quaternion.identity;
        _currentAnimIndex = 0;
        _isPlaying = true;
        // Starting with no active transition makes the next LateUpdate start the first queued
        // animation.
        _isTransitionActive = false;
    }

    /// <summary>
    /// Stops all animations that are found inside "animations" array.
    /// </summary>
    public void StopAllAnimations()
    {
        // This only does something while playing, because _animationArray may be null before the
        // first PlayAnimation.
        if (IsPlaying)
        {
            _isPlaying = false;
            _isTransitionActive = false;
            for (int i = 0; i < _animationArray.Length; i++)
            {
                animations[_animationArray[i]].StopSafe(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// This is a small state machine. When no transition is active it starts the current one. When
    /// one is active it polls IsRunning each frame and moves to the next once it stops.
    /// </summary>
    void LateUpdate()
    {
        if (!_isPlaying)
        {
            return;
        }
        if (_isTransitionActive)
        {
            //this is somewhat ineffective solution, but since we dont have direct access to the animation completion, i have to check it for every frame ;(
            _isTransitionActive = false;
            if (animations[_animationArray[_currentAnimIndex]].IsRunning())
            {
                _isTransitionActive = true;
            }
            else
            {
                _currentAnimIndex++;
                // After the last queued animation, playing stops, then the pool action runs, then
                // the callback fires.
                if (_currentAnimIndex == _animationArray.Length)
                {
                    _isPlaying = false;

                    switch (poolMethod)
                    {
                        case PoolMethod.RecycleAndDisable:
                            GalvoTix.Pool.Recycle(gameObject);
                            break;
                        case PoolMethod.RecycleAndMove:
                            GalvoTix.Pool.RecycleSoft(gameObject);
                            // Soft recycling leaves the object active, so it is moved to
                            // 100,100,100 instead.
                            _transform.position = new Vector3(100, 100, 100);
                            break;
                        case PoolMethod.DisableOnly:
                            gameObject.SetActive(false);
                            break;
                        case PoolMethod.Hide:
                            Hide(true);
                            break;
                        case PoolMethod.None:
                            break;
                    }

                    if (OnAnimationCompleted != null)
                    {
                        OnAnimationCompleted();
                    }
                }
            }
        }
        else
        {
            // The animation is started in one frame and only checked for completion from the next
            // frame onward.
            animations[_animationArray[_currentAnimIndex]].Start();
            _isTransitionActive = true;
        }
    }
}
