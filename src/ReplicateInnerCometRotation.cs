/*
 * Copies the rotation of the sibling InnerComet transform onto this object every frame.
 */
using UnityEngine;

public class ReplicateInnerCometRotation : MonoBehaviour
{
    private Transform _innerComet;
    private Transform _transform;

    public void OnEnable()
    {
        _transform = transform;
        // Searches the parent's children, so an InnerComet must exist under the same parent when
        // this object is enabled.
        _innerComet = _transform.parent.GetComponentInChildren<InnerComet>().transform;
    }

    public void LateUpdate()
    {
        // LateUpdate copies the rotation after this frame's Update calls have run.
        _transform.rotation = _innerComet.rotation;
    }
}
