using UnityEngine;

/// <summary>
/// Pulses the object's scale while its state is on; the space editor turns it on for the Save
/// button while there are unsaved changes. Turning it off gives the object its scale back.
/// </summary>
public class UIAnimScale : MonoBehaviour
{
    /// <summary>
    /// Largest growth of the scale, as a fraction of the normal scale.
    /// </summary>
    [SerializeField] public float Amplitude = 0.1f;
    /// <summary>
    /// Pulses per second.
    /// </summary>
    [SerializeField] public float Frequency = 1f;

    private bool mIsAnim;
    private Vector3 mScale;

    #region Unity

    private void Update()
    {
        if (!mIsAnim)
            return;

        // Grows from the normal scale to (1 + Amplitude) and back.
        float pulse = (Mathf.Sin(Time.time * Frequency * 2f * Mathf.PI) + 1f) * 0.5f;
        transform.localScale = mScale * (1f + Amplitude * pulse);
    }

    /// <summary>
    /// A button hidden while it pulses would otherwise keep its enlarged scale.
    /// </summary>
    private void OnDisable()
    {
        if (mIsAnim)
            transform.localScale = mScale;
    }

    #endregion

    #region Public

    public void SetStateAnim(bool value)
    {
        if (value == mIsAnim)
            return;

        // The normal scale is read when the pulse starts, so it need not be known beforehand.
        if (value)
            mScale = transform.localScale;
        else
            transform.localScale = mScale;

        mIsAnim = value;
    }

    #endregion
}
