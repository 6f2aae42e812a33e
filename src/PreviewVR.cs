/*
 * Singleton that switches between the main editing UI and a VR preview of a space sphere, and
 * survives scene loads when it sits at the root. Entering VR hides the main canvas, enables the VR
 * canvas and raycasters, turns off hotspot editing and starts the space's audio and video. The
 * component is enabled only while in VR, so Update checks Escape and mirrors the space name only
 * then. Leaving VR restores the editor view when the previewed space is still the one open in the
 * panel, and otherwise disables the sphere.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class PreviewVR : MonoBehaviour
{
    public GameObject MainCanvas;
    public GameObject CanvasVR;

    public TMP_Text SpaceName;
    public List<GraphicRaycaster> Raycasters;

    public SpaceSphere SpaceSphere;
    public UISpacePanel SpacePanel;

    public Camera SphereCamera;
    
    static PreviewVR mInstance;
    public static PreviewVR Get
    {
        get
        {
            return mInstance;
        }
    }

    int mIdSpace;

    void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        else if (mInstance == null)
            mInstance = this;

        if (transform.parent == null)
            DontDestroyOnLoad(gameObject);

        // Stays disabled until DisplayVRMode, so Update does not run in editing mode.
        enabled = false;
        CanvasVR.SetActive(false);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuitVRMode();
        }
        if (SpaceName.text != SpaceSphere.Space.Name)
        {
            SpaceName.text = SpaceSphere.Space.Name;
        }
    }

    /// <summary>
    /// The id is stored so that QuitVRMode can compare it with the panel's open space, and refresh
    /// redisplays the sphere with that id first.
    /// </summary>
    public void DisplayVRMode(int idSpace, bool refresh = false)
    {
        if (refresh)
            SpaceSphere.Display(idSpace, true);
        DisplayVRMode();
        mIdSpace = idSpace;
    }

    public void DisplayVRMode()
    {
        MainCanvas.SetActive(false);
        CanvasVR.SetActive(true);
        foreach (GraphicRaycaster gr in Raycasters)
            gr.enabled = true;

        SpacePanel.ResetView();
        enabled = true;
        SpaceSphere.DisableHotspotEditor();

        SpaceSphere.PlayAudio();
        SpaceSphere.PlayVideo();
    }

    public void QuitVRMode()
    {
        // A visible main canvas means VR is already closed, so a repeated call does nothing.
        if (MainCanvas.activeSelf)
            return;
        enabled = false;
        MainCanvas.SetActive(true);
        CanvasVR.SetActive(false);
        foreach (GraphicRaycaster gr in Raycasters)
            gr.enabled = false;

        // The editor view is rebuilt only if the previewed id matches the panel's space; after
        // that the id is reset to -1.
        if (mIdSpace != -1 && SpacePanel.Space != null && SpacePanel.Space.Id == mIdSpace)
        {
            SpaceSphere.Display(SpacePanel.Space, SpacePanel.Hotspots, true);
            if (SpacePanel.ListHotspot.CurrentSelected != null)
                SpacePanel.UpdateHighlight();
            SpacePanel.ResetView();
            SpaceSphere.EnableHotspotEditor();
            SpaceSphere.StopAudio();
            SpaceSphere.StopVideo();
            mIdSpace = -1;
        }
        else
        {
            SpaceSphere.Disable();
        }
    }
}
