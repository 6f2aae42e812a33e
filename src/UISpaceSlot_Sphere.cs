using UnityEngine;

/// <summary>
/// Marker placed by HotspotManager on the sphere (root of PrefabHotSpot). The root holds the
/// position (facing the sphere's centre), the scale and the Collider the editor picks; Child holds
/// the hotspot's own rotation, so the Rotate gizmo turns Child and leaves the root's axes, used by
/// the Move gizmo, as they are.
/// </summary>
public class UISpaceSlot_Sphere : UIDefaultSlot
{
    /// <summary>
    /// Inner object turned by the Rotate gizmo; parent of Content.
    /// </summary>
    [SerializeField] public Transform Child;

    /// <summary>
    /// Thickness of the box collider, in the root's local units.
    /// </summary>
    private const float COLLIDER_DEPTH = 0.01f;

    #region Public

    public override void SetPosition(float x, float y, float z)
    {
        transform.position = new Vector3(x, y, z);
        FaceCentre();
    }

    public override void SetRotation(int x, int y, int z)
    {
        Child.localEulerAngles = new Vector3(x, y, z);
    }

    public override Vector3 GetRotation()
    {
        return Child.localEulerAngles;
    }

    public override void SetSize(int width, int height)
    {
        base.SetSize(width, height);
        ResizeCollider(width, height);
    }

    #endregion

    #region Private

    /// <summary>
    /// Turns the root towards the camera at the sphere's centre, as LookAtTarget does while the
    /// marker is selected (LookAtTarget.Target is set by HotspotManager before SetPosition).
    /// </summary>
    private void FaceCentre()
    {
        LookAtTarget look = GetComponent<LookAtTarget>();
        Vector3 centre = Vector3.zero;
        if (look != null && look.Target != null)
            centre = look.Target.position;
        else if (Camera.main != null)
            centre = Camera.main.transform.position;

        Vector3 direction = transform.position - centre;
        if (direction == Vector3.zero)
            return;

        if (look != null && !look.IsUI)
            direction = -direction;

        transform.rotation = Quaternion.LookRotation(direction);
    }

    /// <summary>
    /// Fits the box collider to the content: Content is a child of Child (unit scale), its
    /// localScale being the size of one pixel.
    /// </summary>
    private void ResizeCollider(int width, int height)
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null || Content == null)
            return;

        Vector3 pixel = Content.localScale;
        box.size = new Vector3(width * pixel.x, height * pixel.y, COLLIDER_DEPTH);
    }

    #endregion
}
