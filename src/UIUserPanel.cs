/*
 * User list panel that empties its content whenever it is enabled and after a delete completes.
 * Delete binds the waiting popup to DataManager's loading status and sets RefreshAfterDelete as
 * its end action before showing it.
 */
using DataSql;
using UnityEngine;
using UnityEngine.Events;

public class UIUserPanel : UIPanel
{
    public GameObject Prefab;
    public Transform Content;
    public UINewUser NewUserPanel;
    public PasseportPanel PasseportPanel;

    private DataManager mData;

    private void Start()
    {
        if (mData == null)
            mData = DataManager.Get;
    }

    private void OnEnable()
    {
        if (mData == null)
            mData = DataManager.Get;
        // Before DataManager is initialised, the list is only emptied.
        if (mData.IsInit == false)
        {
            Clear();
            return;
        }
        Refresh();
    }

    public void Refresh()
    {
        Clear();
        NewUserPanel.Close();
    }

    public void Delete(UserItem userItem)
    {
        MainManager.Get.SetMainUrl();
        PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
        PopupCanvas.Get.Waiting.SetEndAction(RefreshAfterDelete);
        PopupCanvas.Get.ShowWaiting("[DELETE_USER]");
    }

    public void ShowNewUser()
    {
        NewUserPanel.Show();
    }

    private void RefreshAfterDelete()
    {
        Refresh();
    }

    private void Clear()
    {
        // Destroys every child of Content, so the list is empty afterwards.
        foreach (Transform child in Content)
        {
            Destroy(child.gameObject);
        }
    }

}
