/*
 * Holds the permissions of the current user as a Role and answers questions about them through the
 * RolesManager singleton. SetRole parses the role from a JSON string, or LoadAdminRole builds it
 * in code. Every query reads CurrentRole directly, so one of these calls, or an assigned
 * CurrentRole, is needed before querying. FileBrowserManager reads the video flags here to build
 * its video filter.
 */
using System;
using UnityEngine;

/// <summary>
/// AutoResize is the only field that starts with a non-default value.
/// </summary>
[Serializable]
public class Role
{
    public string Name;
    public int PublishProject;
    public bool PrivateProject;
    public int SpacePerProject;
    public bool AccessEditor;
    public bool Video360;
    public bool Video;
    public bool VraySync;
    public bool AutoResize = true;
}
public class RolesManager : MonoBehaviour
{
    public Role CurrentRole;

    #region static
    private static RolesManager mInstance;
    public static RolesManager Get
    {
        get
        {
            if (mInstance == null)
                Debug.LogError("RolesManager not initializated");
            return mInstance;
        }
    }
    /// <summary>
    /// Same singleton setup as the other managers: duplicates destroy their GameObject, and only a
    /// root object is kept across scene loads.
    /// </summary>
    private void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            if (mInstance == null)
                mInstance = this;
        }

        if (this.transform.parent == null)
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }
    #endregion

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    #region Public

    /// <summary>
    /// Set role via le serveur qui retourne un JSON
    /// </summary>
    public void SetRole(string value)
    {
        // Replaces the whole role object, so no previous permission carries over.
        CurrentRole = Utils.FromJsonString<Role>(value);
    }

    /// <summary>
    /// Charge le rôle admin pour les non loggé
    /// </summary>
    public void LoadAdminRole()
    {
        // Every permission flag is switched on, and both numeric limits are set to -1.
        CurrentRole = new Role();
        CurrentRole.Name = "Admin";
        CurrentRole.PublishProject = -1;
        CurrentRole.PrivateProject = true;
        CurrentRole.SpacePerProject = -1;
        CurrentRole.AccessEditor = true;
        CurrentRole.Video360 = true;
        CurrentRole.Video = true;
        CurrentRole.AutoResize = true;
        CurrentRole.VraySync = true;
    }

    /// <summary>
    /// Each query reads CurrentRole without a null check, so a role must be set first.
    /// </summary>
    public bool CanUseVideo360()
    {
        return CurrentRole.Video360;
    }

    public bool CanUseVideo()
    {
        return CurrentRole.Video;
    }

    public bool CanSetPrivateProject()
    {
        return CurrentRole.PrivateProject;
    }

    public int MaxPublishProject()
    {
        // Returns the raw number, including the -1 set by LoadAdminRole; callers decide what it
        // means.
        return CurrentRole.PublishProject;
    }

    public int MaxSpace()
    {
        return CurrentRole.SpacePerProject;
    }

    public bool CanAutoResize()
    {
        return CurrentRole.AutoResize;
    }

    public bool CanVraySync()
    {
        return CurrentRole.VraySync;
    }
    #endregion
}
