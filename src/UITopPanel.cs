using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar above the panels: one button per panel it can switch to (wired in the scene to the
/// UIManager.Show* methods), the signed-in user's e-mail and the project part of the bar. The shown
/// panel's button cannot be clicked. The bar is hidden while the login panel is shown.
/// </summary>
public class UITopPanel : UIPanel
{
    [SerializeField] public Button ListProjectBtn;
    [SerializeField] public Button ListSpaceBtn;
    [SerializeField] public Button MediasBtn;
    [SerializeField] public TMP_Text Email;
    [SerializeField] public GameObject Project;

    private UIPanel mCurrentPanel;

    #region Unity

    /// <summary>
    /// The space list shows the open project, so its button stays off while no project is open
    /// (before the first one is opened, or after the open one was deleted).
    /// </summary>
    private void Update()
    {
        if (ListSpaceBtn == null || UIManager == null)
            return;

        ListSpaceBtn.interactable = mCurrentPanel != UIManager.ListSpacesPanel && IsProjectOpen();
    }

    #endregion

    #region Public

    /// <summary>
    /// UIManager calls it with true for the panel it leaves (null on the first switch) and with
    /// false for the panel it shows. Showing the login panel hides the bar.
    /// </summary>
    public void SetInteractableBtn(bool value, UIPanel panel)
    {
        if (panel == null || UIManager == null)
            return;

        if (!value)
            mCurrentPanel = panel;

        if (panel == UIManager.LoginPanel)
        {
            if (!value)
                Hide();
            return;
        }

        Button btn = GetButton(panel);
        if (btn)
            btn.interactable = value;
    }

    public void DisplayUser(bool show, string email)
    {
        if (Email == null)
            return;

        Email.gameObject.SetActive(show);
        Email.text = show && email != null ? email : "";
    }

    #endregion

    #region Private

    /// <summary>
    /// Null for a panel the bar has no button for (new project, folder sync, space editor).
    /// </summary>
    private Button GetButton(UIPanel panel)
    {
        if (panel == UIManager.ListProject)
            return ListProjectBtn;
        if (panel == UIManager.ListSpacesPanel)
            return ListSpaceBtn;
        if (panel == UIManager.MediasPanel)
            return MediasBtn;
        return null;
    }

    private bool IsProjectOpen()
    {
        return DataManager.Get != null && DataManager.Get.CurrentUser != null && DataManager.Get.CurrentUser.CurrentProject != null;
    }

    #endregion
}
