/*
 * Shows the popup at a screen point, optionally mirrored so its pointer faces left. It resets
 * every piece to the unmirrored scale and x offsets, then lets the base class lay out the text and
 * bring the panel in. When pointLeft is set, it flips the top, the bottom and every pooled middle
 * row to x scale -1 and moves the top, the text and the tap-to-continue text to fixed mirrored x
 * offsets.
 */
using UnityEngine;

public class ScalableDialogBox : ScalablePopupBox {
    public void Show(string text, bool showTapToContinue, Vector2 screenPos, bool pointLeft)
    {
        PositionFromGui = screenPos;
        _showTapToContinue = showTapToContinue;

        // The box is reused, so a flip left over from an earlier left-pointing call is undone here
        // before layout.
        _top.transform.localScale = new Vector3(1, _top.transform.localScale.y, _top.transform.localScale.z);
        _bottom.transform.localScale = new Vector3(1, _bottom.transform.localScale.y, _bottom.transform.localScale.z);
        for (var i = 0; i < _middleRows.Count; i++) {
            _middleRows[i].transform.localScale = new Vector3(1, _middleRows[i].transform.localScale.y, _middleRows[i].transform.localScale.z);
        }
        _top.transform.localPosition = new Vector3(0, _top.transform.localPosition.y, _top.transform.localPosition.z);
        _textField.transform.localPosition = new Vector3(-2.42f, _top.transform.localPosition.y, _top.transform.localPosition.z);
        _tapToContinueText.transform.localPosition = new Vector3(1.862047f, _tapToContinueText.transform.localPosition.y, _tapToContinueText.transform.localPosition.z);

        SetText(text);
        Show();

        // Mirroring comes after Show because SetText puts the top back at x 0 and resets each
        // active row's scale to 1.
        if (pointLeft)
        {
            _top.transform.localScale = new Vector3(-1, _top.transform.localScale.y, _top.transform.localScale.z);
            _bottom.transform.localScale = new Vector3(-1, _bottom.transform.localScale.y, _bottom.transform.localScale.z);
            for (var i = 0; i < _middleRows.Count; i++) {
                _middleRows[i].transform.localScale = new Vector3(-1, _middleRows[i].transform.localScale.y, _middleRows[i].transform.localScale.z); 
            }
            _top.transform.localPosition = new Vector3(-0.59f, _top.transform.localPosition.y, _top.transform.localPosition.z);
            _textField.transform.localPosition = new Vector3(-2.37f, _top.transform.localPosition.y, _top.transform.localPosition.z);
            _tapToContinueText.transform.localPosition = new Vector3(1.94f, _tapToContinueText.transform.localPosition.y, _tapToContinueText.transform.localPosition.z);
        }
    }
}
