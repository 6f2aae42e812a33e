using UnityEngine;

/// <summary>
/// Zooms the sphere camera with the mouse wheel by changing its field of view, within the range the
/// editor's Fov field allows. The zoom only changes the view: ResetFov goes back to the space's
/// start field of view.
/// </summary>
public class ZoomInOutFOV : MonoBehaviour
{
    /// <summary>
    /// Degrees of field of view per wheel notch.
    /// </summary>
    [SerializeField] public float Speed = 5f;

    public DataSql.Space Space { get; set; }

    private const float FOV_MIN = 50f;
    private const float FOV_MAX = 120f;

    private Camera mCamera;

    #region Unity

    private void Awake()
    {
        mCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// The wheel over a panel (a list being scrolled) does not zoom.
    /// </summary>
    private void Update()
    {
        if (mCamera == null)
            return;

        float scroll = Input.mouseScrollDelta.y;
        if (scroll == 0f || Utils.IsPointerOverUIElement())
            return;

        // Wheel up zooms in: a smaller field of view.
        mCamera.fieldOfView = Mathf.Clamp(mCamera.fieldOfView - scroll * Speed, FOV_MIN, FOV_MAX);
    }

    #endregion

    #region Public

    public void ResetFov()
    {
        if (Space == null)
            return;

        if (mCamera == null)
            mCamera = GetComponent<Camera>();
        mCamera.fieldOfView = Space.Fov;
    }

    #endregion
}
