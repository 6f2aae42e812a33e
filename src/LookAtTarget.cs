/*
 * Turns this object every late update to face Target; Start disables the script when Target is
 * unset, so LateUpdate never reads a null target.
 */
using UnityEngine;
using TMPro;

public class LookAtTarget : MonoBehaviour
{
    public Transform Target;
    public bool IsUI = true;

    // Use this for initialization
    void Start()
    {
        if (Target == null)
        {
            Debug.LogWarning("No target, script disable", this);
            enabled = false;
        }
    }

    public void LateUpdate()
    {
        // With IsUI, forward points from the target toward this object, which is the reverse of
        // LookAt.
        if (IsUI)
            transform.rotation = Quaternion.LookRotation(transform.position - Target.position);
        else
            transform.LookAt(Target);
    }
}
