/*
 * Lists the current user's projects in two tabs, owned projects and published public templates,
 * built from ProjectItem prefabs, and shows a no-project panel when there are none. Show and
 * Refresh reset the panels and rebuild both lists, landing on the owned tab, while RefreshPanel
 * rebuilds in place. Picking a project loads it through DataManager behind a waiting popup and, on
 * success, records the user state and opens the space list. A counter shows published projects
 * against the role's limit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Localization;
using TMPro;

public class UIListProject : UIPanel
{
    public GameObject NoProject;
    public GameObject ProjectsPanel;
    public ProjectItem PrefabProject;
    public GameObject ListMyProject;
    public GameObject Content;
    public GameObject ListTemplate;
    public GameObject ContentTemplate;
    public Button MyProjectBtn;
    public Button TemplateBtn;
    public Button VraySyncBtn;
    public UIProjectSetting ProjectPanel;
    public DisplayOnSelect DisplayBtn;
    public TMP_Text NbPublishProject;

    /*********************************************************
     * Unity
     *********************************************************/
    //------------------------------------------------------------------
    void Start()
    {
        // Set in Start, so the settings panel has no link back to this list until this object has
        // started.
        ProjectPanel.ListProject = this;
    }

    //------------------------------------------------------------------
    void Update()
    {
    }

    /*********************************************************
     * API Public
     *********************************************************/
    //------------------------------------------------------------------
    public override void Show()
    {
        base.Show();
        Refresh();
        // The sync button is shown only when the current role allows it, checked again on every
        // Show.
        VraySyncBtn.gameObject.SetActive((RolesManager.Get.CanVraySync()));
    }
    
    //------------------------------------------------------------------
    public override void RefreshPanel()
    {
        base.RefreshPanel();

        // Unlike Refresh, this path does not call ClearPanel or hide the settings panel, and it
        // keeps the current tab because switchPanel is false; it still hides the panel that no
        // longer applies.
        if(DataManager.Get.CurrentUser.Projects == null || DataManager.Get.CurrentUser.Projects.Count == 0)
        {
            NoProject.SetActive(true);
            ProjectsPanel.SetActive(false);
            return;
        }
            
        NoProject.SetActive(false);
        ProjectsPanel.SetActive(true);

        GenerateListProjects(DataManager.Get.CurrentUser.Projects, false);
        SetPublishProject();
    }

    //------------------------------------------------------------------
    public void Refresh()
    {
        ClearPanel();
        ProjectPanel.Hide();

        // With no projects only NoProject is turned on; ClearPanel above has already hidden
        // ProjectsPanel.
        if(DataManager.Get.CurrentUser.Projects == null || DataManager.Get.CurrentUser.Projects.Count == 0)
        {
            NoProject.SetActive(true);
            return;
        }
            
        ProjectsPanel.SetActive(true);

        GenerateListProjects(DataManager.Get.CurrentUser.Projects);
        SetPublishProject();
    }

    //------------------------------------------------------------------
    public void NewProject()
    {
        UIManager.ShowNewProject();
        DisplayBtn.Close();
    }

    //------------------------------------------------------------------
    public void NewProjectGalery()
    {
        UIManager.ShowNewProjectGalery();
        DisplayBtn.Close();
    }

    //------------------------------------------------------------------
    public void ShowProject(int idProject)
    {
        // Choosing the project that is already loaded skips the load and runs the success path
        // directly; the message is only logged on a non-zero code, so it goes unused here.
        if (DataManager.Get.CurrentUser.CurrentProject != null && idProject == DataManager.Get.CurrentUser.CurrentProject.Id)
        {
            LoadProject_callback(0, "Chargement du même projet");
            return;
        }

        // Clears any end action left on the waiting popup before it is shown for this load.
        PopupCanvas.Get.Waiting.SetEndAction(null);
        PopupCanvas.Get.ShowWaiting("[LOAD_PROJECT]");
        DataManager.Get.LoadProject(idProject, LoadProject_callback);
    }

    //------------------------------------------------------------------
    public void ShowMyProject()
    {
        MyProjectBtn.interactable = false;
        TemplateBtn.interactable = true;
        ListMyProject.SetActive(true);
        ListTemplate.SetActive(false);
    }

    //------------------------------------------------------------------
    public void ShowTemplate()
    {
        MyProjectBtn.interactable = true;
        TemplateBtn.interactable = false;
        ListMyProject.SetActive(false);
        ListTemplate.SetActive(true);
    }

    
    //------------------------------------------------------------------
    public void ShowSetting(int idProject)
    {
        ProjectPanel.Show(idProject);
    }



    /*********************************************************
     * privé
     *********************************************************/
    void ClearPanel()
    {
        NoProject.SetActive(false);
        ProjectsPanel.SetActive(false);
    }

    //------------------------------------------------------------------
    void GenerateListProjects(List<DataSql.Project> projects, bool switchPanel = true)
    {
        // Both containers are emptied every time, so each rebuild lists projects from scratch; the
        // destroyed children disappear at the end of the frame.
        foreach(Transform t in Content.transform)
            Destroy(t.gameObject);

        foreach(Transform t in ContentTemplate.transform)
            Destroy(t.gameObject);

        foreach(var project in projects)
        {
            Transform container = null;
            bool isTemplate = true;
            
            // Example: a project with IdUser 7 goes to the owned list whatever the current user's
            // id; one with IdUser 0 goes there only when the current user's Data.Id is also 0,
            // otherwise it is listed as a template only if published and not private, and skipped
            // if not.
            if (project.IdUser != 0 || (project.IdUser == 0 && DataManager.Get.CurrentUser.Data.Id == 0))
            {
                container = Content.transform;
                isTemplate = false;

                ProjectItem projectGO = Instantiate(PrefabProject, container);
                projectGO.Setup(this, project.Name, project.Id, project.IdMedia, project.IsAr, isTemplate, project.Private, project.IsPublish);
            }
            else if(project.IsPublish && !project.Private)
            {
                container = ContentTemplate.transform;

                ProjectItem projectGO = Instantiate(PrefabProject, container);
                projectGO.Setup(this, project.Name, project.Id, project.IdMedia, project.IsAr, isTemplate, project.Private, project.IsPublish);
            }
        }

        // Show and Refresh use the default true, which always lands on the owned projects tab
        // after a rebuild.
        if(switchPanel)
            ShowMyProject();
    }

    //------------------------------------------------------------------
    void LoadProject_callback(int errorCode, string msg)
    {
        // On failure the waiting popup turns into an error popup and the method stops, so the
        // space list is not opened.
        if(errorCode != 0) 
        {
            PopupCanvas.Get.Waiting.ShowErrorPopup("[ERROR_LOADING_PROJECT]");
            Debug.LogError(msg);
            return;
        }

        PopupCanvas.Get.HidePopup();
        // Reads CurrentProject.Id, so a success code needs the current project to be set, which
        // the same-project path has already checked.
        DataManager.Get.UpdateUserState(DataSql.eUserEventAction.IN_PROJECT, DataManager.Get.CurrentUser.CurrentProject.Id, -1);
        UIManager.ShowListSpace();
    }

    //------------------------------------------------------------------
    void SetPublishProject()
    {
        // A maximum of -1 shows the unlimited text; otherwise the localized format gets the
        // published count as argument 0 and the maximum as argument 1, for example 2 and 5.
        if(RolesManager.Get.MaxPublishProject() == -1)
        {
            NbPublishProject.text = LocalizationManager.Get.GetValue("[UNLIMITED_PROJECTS]");
        }
        else
        {
            NbPublishProject.text = string.Format(LocalizationManager.Get.GetValue("[NUMBER_PROJECTS]"),
                                                    DataManager.Get.GetPublishProject(), RolesManager.Get.MaxPublishProject());
        }
    }
}
