/*
 * Builds a popup that stretches vertically to fit its text, from a top, a middle row and a bottom
 * child. Awake caches the children and seeds a pool with the middle row. SetText measures the
 * text's collider and stacks enough middle rows under the top, reusing pooled rows and cloning
 * only when needed, then places the bottom and the text. Show can recentre the stack and brings
 * the UIPanel in, and Hide clears the text and dismisses it. SetText must run before Show, because
 * Align reads the height SetText computes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScalablePopupBox : MonoBehaviour {
    /// <summary>
    /// Chosen in the inspector: TopCenter leaves the stack hanging down from the top piece, and
    /// Center shifts it up by half its height.
    /// </summary>
    public Alignment alignBy;

    #region Variables

    protected GameObject _top;
    protected GameObject _middle;
    protected GameObject _bottom;
    protected SpriteTextExtended _textField;
    protected SpriteText _tapToContinueText;
    /// <summary>
    /// Pool of middle rows; entry 0 is the Middle child itself, added in InitializeReferences, and
    /// later entries are clones that SetText keeps and hides rather than destroys.
    /// </summary>
    protected List<GameObject> _middleRows = new List<GameObject>();
    protected Transform _transform;
    protected UIPanel _panel;
    private float _totalHeightOfPanel;
    protected bool _showTapToContinue;

    #endregion

    #region API

    public Vector2 PositionFromGui {
        set {
            // The screen point is converted with the UI camera, using the main camera's near clip
            // plane as depth; only x and y of the result are kept.
            var worldPoint = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(value.x, value.y, GalvoTix.CameraManager.MainCamera.nearClipPlane));
            _transform.position = new Vector3(worldPoint.x, worldPoint.y, 85); // sit this in front / above dialog list
        }
    }

    #endregion

    #region Unity Hooks

    void Awake() {
        InitializeReferences();
    }

    #endregion

    #region Public Methods

    public void Show() {
        _tapToContinueText.Text = "Tap to continue.";
        Align();
        _panel.BringIn();
    } // Show

    public void Show(string text) {
        SetText(text);
        Show();
    } // Show

    private void Align() {
        switch (alignBy) {
            case Alignment.TopCenter:
                break;
            case Alignment.Center:
                // Example: a total of 3 moves every piece up by 1.5, putting the middle of the
                // stack near the transform origin rather than its top.
                var yOffset = _totalHeightOfPanel / 2;
                for (var i = 0; i < _middleRows.Count; i++) {
                    _middleRows[i].transform.localPosition = new Vector3(_middleRows[i].transform.localPosition.x, _middleRows[i].transform.localPosition.y + yOffset, _middleRows[i].transform.localPosition.z); // set y
                }

                _top.transform.localPosition = new Vector3(_top.transform.localPosition.x, _top.transform.localPosition.y + yOffset, _top.transform.localPosition.z);
                _bottom.transform.localPosition = new Vector3(_bottom.transform.localPosition.x, _bottom.transform.localPosition.y + yOffset, _bottom.transform.localPosition.z);
                _tapToContinueText.transform.localPosition = new Vector3(_tapToContinueText.transform.localPosition.x, _tapToContinueText.transform.localPosition.y + yOffset, _tapToContinueText.transform.localPosition.z);
                _textField.transform.localPosition = new Vector3(_textField.transform.localPosition.x, _textField.transform.localPosition.y + yOffset, _textField.transform.localPosition.z);
                break;
        } // switch
    } // Align

    public void Show(string text, bool showTapToContinue) {
        PositionFromGui = new Vector2(Screen.width / 2f, Screen.height / 2f);
        _showTapToContinue = showTapToContinue;
        SetText(text);
        Show();
    } // Show

    public void Show(string text, bool showTapToContinue, Vector2 screenPos) {
        PositionFromGui = screenPos;
        _showTapToContinue = showTapToContinue;
        SetText(text);
        Show();
    } // Show

    public void Hide()
    {
        _textField.Text = null;
        _tapToContinueText.Text = null;
        _showTapToContinue = false;
        _panel.Dismiss();
    }

    public void SetText(string text) {
        _top.transform.localPosition = new Vector3(0, 0, -0.1f);
         
        // update the text and collider (start 0,0)
        _textField.Text = text;
        // The collider is refreshed for the new text so that its height, read below, measures the
        // text block.
        _textField.UpdateCollider();

        var textSize = _textField.gameObject.GetComponent<BoxCollider>();
        var topSize = (BoxCollider)_top.collider;
        var middleSize = (BoxCollider)_middle.collider;
        var bottomSize = (BoxCollider)_bottom.collider;

        var instantiate = _middle.gameObject;
        // Shifting by half the width difference lines up the left edges: with a top 4 wide and a
        // middle 5 wide, the middle's centre sits at 0.5, so both left edges fall at -2.
        var widthOffset = (middleSize.size.x - topSize.size.x) / 2f;
        var layeringOfMiddle = new Vector3(_top.transform.localPosition.x + widthOffset,
            _top.transform.localPosition.y - (topSize.size.y + middleSize.size.y) / 2f,
            _top.transform.localPosition.z);

        instantiate.transform.localPosition = layeringOfMiddle;
        // The running height starts from the top and bottom only; row 0 is placed but not added.
        _totalHeightOfPanel = topSize.size.y + bottomSize.size.y;

        // The required height is the text height plus 0.2, plus 0.3 more when the prompt is shown.
        var yPosOfMiddle = textSize.size.y + 0.2f;
        if (_showTapToContinue)
        {
            _tapToContinueText.gameObject.SetActive(true);
            yPosOfMiddle += 0.3f;
        }
        else {
            _tapToContinueText.gameObject.SetActive(false);
        }

        var index = 1;
        // Example: with top and bottom 1 high, rows 0.5 high and text 2.5 high without the prompt,
        // 2.7 is needed; the total goes 2, 2.5, 3, so two extra rows are stacked, each one row
        // height below the last.
        while (yPosOfMiddle >= _totalHeightOfPanel) {
            layeringOfMiddle = new Vector3(layeringOfMiddle.x, instantiate.transform.localPosition.y - middleSize.size.y, layeringOfMiddle.z);
         
         //instantiate the box
            if (index >= _middleRows.Count)
            {
                instantiate = Instantiate(_middle, layeringOfMiddle, Quaternion.identity) as GameObject;
                _middleRows.Add(instantiate);
                index++;
            }
            else {
                instantiate = _middleRows[index];
                instantiate.SetActive(true);
                index++;
            }
            instantiate.transform.parent = _transform; // apply hierarchy
            instantiate.transform.localScale = new Vector3(1, 1, 1);
            // Local position is set again after parenting because the clone was created at that
            // point in world space, and the scale reset also undoes any mirroring.
            instantiate.transform.localPosition = layeringOfMiddle;
            _totalHeightOfPanel += ((BoxCollider)instantiate.collider).size.y;
        }

        for (var i = index; i < _middleRows.Count; i++) {
            _middleRows[i].SetActive(false);
        }
            
        widthOffset = (bottomSize.size.x - middleSize.size.x) / 2f;
        // The bottom hangs below the last placed row and is left-aligned with it by the same
        // half-width shift.
        layeringOfMiddle = new Vector3(layeringOfMiddle.x + widthOffset,
            instantiate.transform.localPosition.y - (bottomSize.size.y + middleSize.size.y) / 2f,
            layeringOfMiddle.z);

        _bottom.transform.localPosition = layeringOfMiddle;

        if (_showTapToContinue)
        {
            _tapToContinueText.transform.localPosition =
                new Vector3(_tapToContinueText.transform.localPosition.x, layeringOfMiddle.y + 0.35f, _tapToContinueText.transform.localPosition.z);
            _textField.transform.localPosition = new Vector3(_textField.transform.localPosition.x, 0.2f, _textField.transform.localPosition.z);
        }
        else {
            _textField.transform.localPosition = new Vector3(_textField.transform.localPosition.x, 0.05f, _textField.transform.localPosition.z);
        }
    } // SetText

    #endregion

    #region Private Methods

    #region Initialization

    private void InitializeReferences() {
        _transform = transform;
        // Children are found by these exact names; the collider added to the text object is what
        // SetText measures.
        _textField = _transform.FindChild("control_text").GetComponent<SpriteTextExtended>();
        _tapToContinueText = _transform.FindChild("continue_text").GetComponent<SpriteText>();
        _top = _transform.FindChild("Top").gameObject;
        _middle = _transform.FindChild("Middle").gameObject;
        _bottom = _transform.FindChild("Bottom").gameObject;
        _panel = _transform.GetComponent<UIPanel>();
        _middleRows.Add(_middle);
        _textField.gameObject.AddComponent<BoxCollider>();
    } // InitializeReferences

    #endregion

    #endregion

    public enum Alignment {
        TopCenter,
        Center
    }
}
