/*
 * Drives a tutorial marker made of child "Inner Circle" and "Outer Circle" objects, each with a
 * Text2D for named animations and a mesh whose vertex colours set its colour. It snaps to a target
 * through a SnapToGameObject added on first use, and can glide there and rescale over time. Inner
 * and outer percentages map to child scales within a min–max limit. Preset animations combine
 * Text2D animations with timed colour fades, which run as coroutines with one fade kept per
 * circle.
 */
using UnityEngine;
using System.Collections;

public class TutorialTutorCircle : MonoBehaviour
{
    private SnapToGameObject _snap;
    private Transform _outerCircle;
    private Transform _innerCircle;
    private Text2D _innerCircleText2D;
    private Text2D _outerCircleText2D;
    private Transform _transform;
    private float _innerCirclePercentage;
    private float _outerCirclePercentage;
    private float _minScale;
    private float _maxScale;
    private float _currentOuterScale = 1f;
    private float _currentInnerScale = 1f;
    private IEnumerator _innerColorRoutine;
    private IEnumerator _outerColorRoutine;
    public float rotate;
    public Color outsideDoneColor;
    public Color insideDoneColor;
    public Color outsideThrowColor;
    public Color insideThrowColor;
    public Color outsideDeadColor;
    public Color insideDeadColor;
    
    /// <summary>
    /// Created on first access, with its offset set one unit down.
    /// </summary>
    private SnapToGameObject Snap
    {
        get
        {
            if (!_snap)
            {
                _snap = gameObject.AddComponent<SnapToGameObject>();
                _snap.Offset = new Vector3(0f, -1f, 0f);
            }
            return _snap;
        }
    }

    public Transform SnapTarget 
    {
        get { return Snap.SnapTarget; }
        set { Snap.SnapTarget = value; }
    }

    public void MoveToNewSnapTarget(Transform target, float scale, float t = 2, float delay = 0)
    {
        BicikAnim();
        
        // Snapping is turned off so the move routine can drive the position; the routine
        // re-enables it when it arrives.
        Snap.enabled = false;
        Snap.SnapTarget = target;

        StartCoroutine(MoveToNewSnapRoutine(t));
        // Move and rescale run in parallel over the same t; only the rescale honours delay.
        StartCoroutine(ChangeScaleOverTime(scale, t, delay));
    }

    public void SetScale(float scale, float t = 0, float delay = 0)
    {
        if (t > 0)
        {
            StartCoroutine(ChangeScaleOverTime(scale, t, delay));
            return;
        }

        // With t at or below zero, the scale is applied at once and delay is ignored.
        _transform.localScale = Vector3.one*scale;
    }

    /// <summary>
    /// Both limits start at 0, so until this is called any positive percentage is treated as above
    /// the maximum.
    /// </summary>
    public void SetScaleLimit(float minScale, float maxScale)
    {
        _minScale = minScale;
        _maxScale = maxScale;
    }

    public void SetColor(Color color, float t = 0, float delay = 0)
    {
        SetInnerCircleColor(color, t, delay);
        SetOuterCircleColor(color, t, delay);
    }

    private IEnumerator ChangeScaleOverTime(float scale, float t, float delay)
    {
        if (delay > 0)
        {
            // The delay is counted in real time, unaffected by Time.timeScale, while the animation
            // below advances with scaled Time.deltaTime.
            float targetTime = Time.realtimeSinceStartup + delay;
            while (targetTime - Time.realtimeSinceStartup > 0)
            {
                yield return null;
            }
        }

        float animPerc = 0f;
        // Starts from the current x scale, so a non-uniform scale becomes uniform on the first
        // step.
        float _startScale = _transform.localScale.x;

        while (animPerc < t)
        {
            animPerc += Time.deltaTime;

            // animPerc is elapsed seconds, clamped to t so the last step lands on the eased end
            // value; with t at 0 the loop never runs.
            if (animPerc > t) animPerc = t;



            _transform.localScale = MathS.Lerp(_startScale, scale,
                            EZAnimation.backOut(animPerc, 0, 1, t)) * Vector3.one;

            yield return null;
        }
    }
    
    private IEnumerator MoveToNewSnapRoutine(float t)
    {
        float animPerc = 0f;
        Vector3 _startPos = _transform.position;

        while (animPerc < 1)
        {
            // Advances by deltaTime/t so the move lasts t seconds; for example, t 2 at 60 fps adds
            // about 0.0083 per frame.
            animPerc += Time.deltaTime*(1/t);

            if (animPerc > 1) animPerc = 1;

            // The target's position is read every frame, so a moving target is still reached at
            // the end.
            _transform.position = MathS.Vector3Lerp(_startPos, Snap.SnapTarget.position, animPerc);

            yield return null;
        }

        // Uses the field directly; it is set because Snap was accessed before this routine
        // started.
        _snap.enabled = true;
    }


    /// <summary>
    /// Clamps into [_minScale, _maxScale]. Below the minimum the circle is hidden at scale 0; above
    /// the maximum it is drawn at full scale 1 and Bicik plays; in between, the value is the scale.
    /// For example, with limits .2 and .8, .1 hides it, .5 gives scale .5, and .9 gives scale 1.
    /// </summary>
    public float OuterCirclePercentage
    {
        set
        {
            _outerCirclePercentage = value;

            if (_outerCirclePercentage < _minScale)
            {
                _outerCirclePercentage = _minScale;
                _outerCircle.localScale = Vector3.zero;
                _currentOuterScale = 0f;
            }
            else if (_outerCirclePercentage > _maxScale)
            {
                _outerCirclePercentage = _maxScale;
                _outerCircle.localScale = Vector3.one;
                _currentOuterScale = 1f;
                BicikAnim();
            }
            else
            {
                _outerCircle.localScale = Vector3.one * _outerCirclePercentage;
                _currentOuterScale = _outerCirclePercentage;
            }
        }

        get { return _outerCirclePercentage; }
    }

    /// <summary>
    /// Same clamping as OuterCirclePercentage, applied to the inner circle.
    /// </summary>
    public float InnerCirclePercentage
    {
        set
        {
            _innerCirclePercentage = value;
            if (_innerCirclePercentage < _minScale)
            {
                _innerCirclePercentage = _minScale;
                _innerCircle.localScale = Vector3.zero;
                _currentInnerScale = 0f;
            }
            else
            {
                if (_innerCirclePercentage > _maxScale)
                {
                    _innerCirclePercentage = _maxScale;
                    _innerCircle.localScale = Vector3.one;
                    _currentInnerScale = 1f;
                    BicikAnim();
                }
                else
                {
                    _innerCircle.localScale = Vector3.one*_innerCirclePercentage;
                    _currentInnerScale = _innerCirclePercentage;
                }
            }
        }

        get { return _innerCirclePercentage; }
    }

    public void BicikAnim()
    {
        // Each circle's current logical scale is handed to its Text2D before the animation is
        // played.
        _innerCircleText2D.SetScale(_currentInnerScale*Vector3.one);
        _innerCircleText2D.PlayAnimation("Bicik");

        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);
        _outerCircleText2D.PlayAnimation("Bicik");

        
    }

    public void PulseAnim()
    {
        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);
        _outerCircleText2D.PlayAnimation("Pulse");
    }

    public void DoneAnim()
    {
        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);
        _outerCircleText2D.PlayAnimation("Done");

        SetInnerCircleColor(Color.clear, .25f);
        SetOuterCircleColor(Color.clear, 1f);
        
    }

    public void FullAnim()
    {
        _innerCircleText2D.SetScale(_currentInnerScale * Vector3.one);
        _innerCircleText2D.PlayAnimation("Full");

        // Only the inner circle plays Full; the outer one gets its scale and a colour fade.
        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);

        SetInnerCircleColor(insideDoneColor, .25f);
        SetOuterCircleColor(outsideDoneColor, .25f);
    }

    public void StopAllAnims()
    {
        _innerCircleText2D.StopAllAnimations();
        _outerCircleText2D.StopAllAnimations();
        // Also stops any scale, move and colour coroutines; a move stopped this way leaves
        // snapping off.
        StopAllCoroutines();
    }

    public void ThrowAnim()
    {
        _innerCircleText2D.SetScale(_currentInnerScale * Vector3.one);
        _innerCircleText2D.PlayAnimation("Bicik");

        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);
        _outerCircleText2D.PlayAnimation("Bicik");
       
        SetInnerCircleColor(insideThrowColor, .25f);
        SetOuterCircleColor(outsideThrowColor, .25f);
    }

    public void DeadAnim()
    {
        _outerCircleText2D.SetScale(_currentOuterScale * Vector3.one);
        _outerCircleText2D.PlayAnimation("Done");

        // The dead colours are set at once, and the fades below start from them, because a fade
        // reads its start colour when it begins.
        SetInnerCircleColor(insideDeadColor, 0f);
        SetOuterCircleColor(outsideDeadColor, 0f);

        
        SetInnerCircleColor(Color.clear, .25f);
        SetOuterCircleColor(Color.clear, 1f);
    }

    private void Awake()
    {
        _transform = transform;
        _innerCircle = _transform.FindChild("Inner Circle");
        _innerCircleText2D = _innerCircle.GetComponent<Text2D>();
        _innerCircleText2D.OnAnimationCompleted += OnInnerCircleAnimationCompleted;

        _outerCircle = _transform.FindChild("Outer Circle");
        _outerCircleText2D = _outerCircle.GetComponent<Text2D>();
        _outerCircleText2D.OnAnimationCompleted += OnOuterCircleAnimationCompleted;
    }

    public void SetInnerCircleColor(Color newColor, float t = 0, float delay = 0)
    {
        if (t > 0)
        {
            // Stopping the previous fade keeps a single colour fade per circle, so two fades never
            // write the same mesh.
            if (_innerColorRoutine != null) StopCoroutine(_innerColorRoutine);
            StartCoroutine(_innerColorRoutine = SetColorOverTime(_innerCircle.gameObject, newColor, t, delay));
            return;
        }
        SetMeshColor(_innerCircle.gameObject, newColor);
    }

    public void SetOuterCircleColor(Color newColor, float t = 0, float delay = 0)
    {
        if (t > 0)
        {
            if (_outerColorRoutine != null) StopCoroutine(_outerColorRoutine);
            StartCoroutine(_outerColorRoutine = SetColorOverTime(_outerCircle.gameObject, newColor, t, delay));
            return;
        }

        SetMeshColor(_outerCircle.gameObject, newColor);
    }

    private IEnumerator SetColorOverTime(GameObject go, Color newColor, float t, float delay = 0)
    {
        if (delay > 0)
        {
            float targetTime = Time.realtimeSinceStartup + delay;
            while (targetTime - Time.realtimeSinceStartup > 0)
            {
                yield return null;
            }
        }

        float animPerc = 0f;
        // The start colour is the first vertex colour of the shared mesh, so the change also shows
        // on any other object using that mesh.
        Color _startColor = go.GetComponent<MeshFilter>().sharedMesh.colors[0];

        while (animPerc < 1)
        {
            // Progress runs from 0 to 1 over t seconds and is clamped so the final colour is
            // exact.
            animPerc += Time.deltaTime * (1 / t);

            if (animPerc > 1) animPerc = 1;

            SetMeshColor(go, MathS.ColorLerp(_startColor, newColor, animPerc));

            yield return null;
        }
    }

    private void SetMeshAlpha(GameObject go, float alphaNew)
    {
        Mesh _mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] _vertices = _mesh.vertices;

        Color32[] _newColors = new Color32[_vertices.Length];
        Color current = new Color(_newColors[0].r, _newColors[0].g, _newColors[0].b, alphaNew);
        for (int i = 0; i < _newColors.Length; i++)
        {
            _newColors[i] = current;
        }

        _mesh.colors32 = _newColors;
    }

    private void SetMeshColor(GameObject go, Color colorNew)
    {
        Mesh _mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] _vertices = _mesh.vertices;

        // One colour per vertex, sized from the vertex count; converting Color to Color32
        // quantises each channel to 8 bits.
        Color32[] _newColors = new Color32[_vertices.Length];
        
        for (int i = 0; i < _newColors.Length; i++)
        {
            _newColors[i] = colorNew;
        }

        _mesh.colors32 = _newColors;
    }

    private void OnInnerCircleAnimationCompleted()
    {
        
    }

    private void OnOuterCircleAnimationCompleted()
    {
        
    }

    void LateUpdate()
    {
        // Spins only the outer circle about this object's up axis in world space, at rotate
        // degrees per second.
        if (rotate != 0)
        {
            _outerCircle.Rotate(_transform.up, rotate*Time.deltaTime, UnityEngine.Space.World);
        }
    }
}
