/*
 * Shows the properties of a selected hotspot line. Show switches to the general panel and fills it
 * from the line, or falls back to the hide panel when given null.
 */
using UnityEngine;

public class UIProperties : MonoBehaviour
{
    public UIGeneralProperties GeneralPanel;
    public GameObject HidePanel;

    /// <summary>
    /// The panel currently shown; ShowPanel deactivates it before activating the next one, so
    /// switching hides the previous panel.
    /// </summary>
    private GameObject mCurrentPanel;

    public UISpacePanel SpacePanel { get; set; }

    public void Clear()
    {
        ShowPanel(HidePanel);
        GeneralPanel.gameObject.SetActive(false);
    }

    public void Show(UILineHotspot lineHotspot)
    {
        if (lineHotspot == null)
        {
            Clear();
            return;
        }

        ShowPanel(GeneralPanel.gameObject);
        GeneralPanel.Setup(lineHotspot);
    }

    public void UpdateLineHotspot(UILineHotspot lineHotspot)
    {
        GeneralPanel.Setup(lineHotspot);
    }

    public void LockControl(bool value)
    {
        GeneralPanel.LockControl(value);
    }

    private void ShowPanel(GameObject panel)
    {
        if (mCurrentPanel != null) mCurrentPanel.SetActive(false);
        mCurrentPanel = panel;
        mCurrentPanel.SetActive(true);
    }
}
