/*
 * Builds the project list panel and the new-project form under scene.Canvas and stores them as
 * scene.ListProject and scene.NewProject for SceneManagers.Link. The list holds a no-project
 * message and a projects area with two sub-lists, mine and templates, each with its own content
 * node for rows. Its add menu, row prefab and settings dialog are built here too. The prefab goes
 * under scene.Prefabs and the settings dialog becomes a child of the list. The form reads
 * scene.MediaPicker, so the media picker must already exist when Build runs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The project list with its row prefab and settings dialog, and the new-project form.
/// </summary>
public static class SceneProjects
{
    public static void Build(Scene scene)
    {
        Transform canvas = scene.Canvas;

        UIListProject list = Ui.Panel<UIListProject>(canvas, "ListProject");
        // The empty message and the projects area are separate siblings, and the two sub-lists
        // live inside ProjectsPanel.
        list.NoProject = Ui.Node(list.transform, "NoProject");
        Ui.Label(list.NoProject.transform, "Text", "[NO_PROJECT]");
        list.ProjectsPanel = Ui.Node(list.transform, "ProjectsPanel");
        list.MyProjectBtn = Ui.Button(list.ProjectsPanel.transform, "MyProjectBtn", "[MY_PROJECTS]", list.ShowMyProject);
        list.TemplateBtn = Ui.Button(list.ProjectsPanel.transform, "TemplateBtn", "[TEMPLATES]", list.ShowTemplate);
        list.ListMyProject = Ui.Node(list.ProjectsPanel.transform, "ListMyProject");
        // Rows for my projects go under Content and template rows under ContentTemplate; the two
        // buttons above are given ShowMyProject and ShowTemplate.
        list.Content = Ui.Node(list.ListMyProject.transform, "Content");
        list.ListTemplate = Ui.Node(list.ProjectsPanel.transform, "ListTemplate");
        list.ContentTemplate = Ui.Node(list.ListTemplate.transform, "ContentTemplate");
        // NbPublishProject sits on the list itself, outside ProjectsPanel.
        list.NbPublishProject = Ui.Label(list.transform, "NbPublishProject");

        // The add menu beside its button, both in a group that holds DisplayOnSelect: the pointer
        // entering the group opens the menu and it stays open while the pointer is over the group,
        // so an entry can be clicked (as the space list's add menu).
        Image group = Ui.Image(list.transform, "AddGroup");
        Button addBtn = Ui.Button(group.transform, "AddBtn", "[NEW]");
        // DisplayOnSelect goes on the group, not on the button, with the button as AddBtn and the
        // menu node as Obj.
        list.DisplayBtn = group.gameObject.AddComponent<DisplayOnSelect>();
        list.DisplayBtn.AddBtn = addBtn;
        list.DisplayBtn.Obj = Ui.Node(group.transform, "AddMenu");
        Ui.Button(list.DisplayBtn.Obj.transform, "NewProjectBtn", "[NEW_PROJECT]", list.NewProject);
        // VraySyncBtn is kept as a field, while NewProjectBtn is only given its handler.
        list.VraySyncBtn = Ui.Button(list.DisplayBtn.Obj.transform, "VraySyncBtn", "[FOLDER_SYNC]", list.NewProjectGalery);

        list.PrefabProject = ProjectPrefab(scene.Prefabs);
        list.ProjectPanel = Settings(list.transform, scene);
        scene.ListProject = list;

        UINewProject newProject = Ui.Panel<UINewProject>(canvas, "NewProject");
        newProject.Name = Ui.Input(newProject.transform, "Name", "[PROJECT_NAME]");
        newProject.NameMedia = Ui.Label(newProject.transform, "NameMedia");
        newProject.Preview = Preview(newProject.transform);
        newProject.ImageBtn = Ui.Button(newProject.transform, "ImageBtn", "[CHOOSE_IMAGE_360]", newProject.SelectImage);
        newProject.DefaultImageBtn = Ui.Button(newProject.transform, "DefaultImageBtn", "[DEFAULT_BACKGROUND]", newProject.SelectDefaultImage);
        newProject.SaveBtn = Ui.Button(newProject.transform, "SaveBtn", "[CREATE]", newProject.Save_Click);
        Ui.Button(newProject.transform, "CancelBtn", "[CANCEL]", newProject.Cancel_Click);
        // This is the shared media picker; if scene.MediaPicker is still null here, the form gets
        // null.
        newProject.MediaPanel = scene.MediaPicker;
        scene.NewProject = newProject;
    }

    /// <summary>
    /// A media preview as the forms hold it: icon, name, spinner.
    /// </summary>
    public static UIPreviewMedia Preview(Transform parent)
    {
        // Public so any form can reuse it; the settings dialog's AR tab calls it too.
        UIPreviewMedia preview = Ui.Add<UIPreviewMedia>(parent, "Preview");
        preview.Icon = Ui.RawImage(preview.transform, "Icon");
        preview.Name = Ui.Label(preview.transform, "PreviewName");
        preview.Loading = Ui.Image(preview.transform, "Loading").gameObject;
        return preview;
    }

    /// <summary>
    /// A project row. The title sits in OpenBtn (→ SelectProject), so `show` prints the button
    /// with the project's name and, beside it, the thumbnail, the state and the user count.
    /// </summary>
    private static ProjectItem ProjectPrefab(Transform prefabs)
    {
        GameObject go = Ui.Node(prefabs, "ProjectItem");
        go.AddComponent<Image>();
        ProjectItem item = go.AddComponent<ProjectItem>();
        // OpenBtn takes no label text; the Title label placed inside it supplies the project's
        // name.
        Button open = Ui.Button(go.transform, "OpenBtn", null, item.SelectProject);
        item.Title = Ui.Label(open.transform, "Title");
        item.Img = Ui.RawImage(go.transform, "Img");
        item.Loading = Ui.Image(go.transform, "Loading").gameObject;
        // IconAr, Loading and PrivateIcon are stored as GameObjects, not as their components.
        item.IconAr = Ui.Label(go.transform, "IconAr", "AR").gameObject;
        item.StateGroup = Ui.Node(go.transform, "StateGroup");
        item.Publish = Ui.Label(item.StateGroup.transform, "Publish");
        item.PrivateIcon = Ui.Label(item.StateGroup.transform, "PrivateIcon", "[PRIVATE]").gameObject;
        item.NbUser = Ui.Node(go.transform, "NbUser");
        item.NbUserTxt = Ui.Label(item.NbUser.transform, "NbUserTxt");
        item.DupplicateBtn = Ui.Button(go.transform, "DupplicateBtn", "[DUPLICATE]", item.DupplicateProject);
        item.SettingBtn = Ui.Button(go.transform, "SettingBtn", "[SETTINGS]", item.ShowSetting);
        item.DeleteBtn = Ui.Button(go.transform, "DeleteBtn", "[DELETE]", item.DeleteProject);
        return item;
    }

    /// <summary>
    /// Builds the project settings dialog as a child of the list, with two tabs, general and AR,
    /// each selected by its own button and each with its own validate button.
    /// </summary>
    private static UIProjectSetting Settings(Transform parent, Scene scene)
    {
        UIProjectSetting setting = Ui.Panel<UIProjectSetting>(parent, "ProjectSetting");
        Transform t = setting.transform;
        setting.Overlay = Ui.Image(t, "Overlay").gameObject;
        setting.GeneralBtn = Ui.Button(t, "GeneralBtn", "[GENERAL]", setting.ShowGeneralPanel);
        setting.ArBtn = Ui.Button(t, "ArBtn", "[AR]", setting.ShowArPanel);

        setting.GeneralPanel = Ui.Node(t, "GeneralPanel");
        Transform general = setting.GeneralPanel.transform;
        setting.Name = Ui.Input(general, "Name", "[PROJECT_NAME]");
        setting.IsPublish = Ui.Toggle(general, "IsPublish", "[PROJECT_PUBLISH]", null, setting.IsPublish_OnValueChanged);
        // Only IsPublic and IsPrivate share the ToggleGroup, so turning one on turns the other
        // off; IsPublish and ProtectWithPwd get no group and change independently.
        ToggleGroup access = general.gameObject.AddComponent<ToggleGroup>();
        setting.IsPublic = Ui.Toggle(general, "IsPublic", "[PUBLIC]", access, setting.IsPublic_OnValueChanged);
        setting.IsPrivate = Ui.Toggle(general, "IsPrivate", "[PRIVATE]", access, setting.IsPrivate_OnValueChanged);
        setting.ProtectWithPwd = Ui.Toggle(general, "ProtectWithPwd", "[PASSWORD_PROTECTED]", null, setting.ProtectWithPwd_OnValueChanged);
        // Password is a plain input here, unlike the masked login password.
        setting.Password = Ui.Input(general, "Password", "[PASSWORD]");

        setting.ArPanel = Ui.Node(t, "ArPanel", false);
        Transform ar = setting.ArPanel.transform;
        setting.IsRa = Ui.Toggle(ar, "IsRa", "[AUGMENTED_REALITY]", null, setting.IsRa_OnValueChanged);
        setting.RaDropdown = Ui.Dropdown(ar, "RaDropdown");
        // Uses the same preview layout as the new-project form, placed in the AR tab.
        setting.PreviewRa = Preview(ar);

        // Each tab has its own validate button, both calling Save, and the list keeps both.
        setting.ValidateBtn = new List<Button>
        {
            Ui.Button(general, "ValidateBtn", "[VALIDATE]", setting.Save),
            Ui.Button(ar, "ValidateArBtn", "[VALIDATE]", setting.Save),
        };
        // The close button stays on the dialog root, outside both tabs.
        Ui.Button(t, "CloseBtn", "[CLOSE]", setting.Hide);
        return setting;
    }
}
