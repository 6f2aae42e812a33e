/*
 * Switches between the UI panels so only one is shown at a time, starting with login. Awake links
 * each panel back to this manager and hides the content panels, then Start shows login. Every Show
 * method goes through ChangePanel. It ignores a request for the panel already shown, routes the
 * exit from an unsaved space panel to its save prompt, hides the old panel, updates the top bar's
 * buttons and shows the new one.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class UIManager : MonoBehaviour
{

    [SerializeField] public UIListProject ListProject;
    [SerializeField] public UINewProject NewProject;
    [SerializeField] public UIPanel VraySync;
    [SerializeField] public UIListSpacePanel ListSpacesPanel;
    [SerializeField] public UIPanel LoginPanel;
    [SerializeField] public UIPanel MediasPanel;
    [SerializeField] public UITopPanel TopPanel;
    [SerializeField] public UISpacePanel SpacePanel;

    /// <summary>
    /// Null until the first panel is shown; Refresh dereferences it, so it needs a panel to have
    /// been shown first.
    /// </summary>
    private UIPanel mCurrentPanel;

    private void Awake()
    {
        SetupLink();
        DisableAll();
        mCurrentPanel = null;
    }

    private void Start()
    {
        ShowLogin();
    }

    private void Update()
    {

    }

    public void ShowPanel(UIPanel panel)
    {
        ChangePanel(panel);
    }

    public void ShowLogin()
    {
        ChangePanel(LoginPanel);
    }

    public void ShowListProject()
    {
        ChangePanel(ListProject);
    }

    public void ShowNewProject()
    {
        ChangePanel(NewProject);
    }

    public void ShowNewProjectGalery()
    {
        ChangePanel(VraySync);
    }

    public void ShowListSpace()
    {
        ChangePanel(ListSpacesPanel);
    }

    public void ShowMedias()
    {
        ChangePanel(MediasPanel);
    }

    /// <summary>
    /// Controls are locked when the current project has IdUser 0 while the logged-in user's id is
    /// nonzero, or when the space panel is not Master. Otherwise they are unlocked.
    /// </summary>
    public void ShowSpace(int idSpace)
    {
        

        ChangePanel(SpacePanel);
        // Init runs after the switch request even if ChangePanel stopped to ask about saving.
        SpacePanel.Init(idSpace);

        if (DataManager.Get.CurrentUser.CurrentProject.IdUser == 0 && DataManager.Get.CurrentUser.Data.Id != 0)
        {
            SpacePanel.LockControl(true);
            return;
        }
        if (!SpacePanel.Master)
        {
            SpacePanel.LockControl(true);
            return;
        }
        SpacePanel.LockControl(false);
    }

    public void Refresh()
    {
        mCurrentPanel.RefreshPanel();
    }

    private void ChangePanel(UIPanel nextPanel)
    {
        if (mCurrentPanel != null && mCurrentPanel == nextPanel)
        {
            return;
        }

        // Leaving the space panel turns off its gizmos. If it has unsaved changes, AskSave
        // receives the target panel and the switch stops here.
        if (mCurrentPanel != null && mCurrentPanel.GetType() == typeof(UISpacePanel))
        {
            ((UISpacePanel)mCurrentPanel).RTGManager.DisableGizmos();
            if (((UISpacePanel)mCurrentPanel).NeedSave)
            {
                ((UISpacePanel)mCurrentPanel).AskSave(nextPanel);
                return;
            }
        }


        if (mCurrentPanel != null)
        {
            mCurrentPanel.Hide();
        }
        // Re-enables the top bar button of the panel being left and disables the one for the new
        // panel; on the first switch the previous panel is null.
        TopPanel.SetInteractableBtn(true, mCurrentPanel);
        mCurrentPanel = nextPanel;
        TopPanel.SetInteractableBtn(false, mCurrentPanel);
  

        nextPanel.Show();

        // The top bar, user email and project area appear for every panel except login.
        if (nextPanel != LoginPanel)
        {
            TopPanel.Show();
            TopPanel.DisplayUser(true, DataManager.Get.CurrentUser.Data.Email);
            TopPanel.Project.SetActive(true);
        }


    }

    /// <summary>
    /// Gives each panel a reference back to this manager so panels and nodes can request switches.
    /// </summary>
    private void SetupLink()
    {
        ListSpacesPanel.UIManager = this;
        LoginPanel.UIManager = this;
        MediasPanel.UIManager = this;
        TopPanel.UIManager = this;
        SpacePanel.UIManager = this;
        NewProject.UIManager = this;
        VraySync.UIManager = this;
        ListProject.UIManager = this;
    }

    private void DisableAll()
    {
        ListSpacesPanel.Hide();
        LoginPanel.Hide();
        MediasPanel.Hide();
        SpacePanel.Hide();
        NewProject.Hide();
        VraySync.Hide();
        ListProject.Hide();
    }
}
