using System.Collections.Generic;
using DataSql;
using UnityEngine;

/// <summary>
/// Lists the quizzes of the open project, one QuizzItem row each, and deletes a quiz with its
/// responses. The list is rebuilt each time the panel is enabled and each time the quizzes or
/// their responses change while it is shown.
/// </summary>
public class UIQuizzPanel : UIPanel
{
    [SerializeField] public QuizzItem PrefabQuizz;
    [SerializeField] public Transform Content;

    private const string CONFIRM_DELETE_QUIZZ_KEY = "[CONFIRM_DELETE_QUIZZ]";

    private List<QuizzItem> mItems = new List<QuizzItem>();

    #region Unity

    private void OnEnable()
    {
        // Before the data is loaded there is nothing to list.
        if (DataManager.Get == null || !DataManager.Get.IsInit)
        {
            Clear();
            return;
        }

        // The quizzes come in with the background refresh, so the list follows their changes
        // while it is shown.
        DataManager.Get.OnChangeQuizzsDictionary.AddListener(Refresh);
        DataManager.Get.OnChangeQuizzResponsesDictionary.AddListener(Refresh);
        Refresh();
    }

    private void OnDisable()
    {
        if (DataManager.Get == null)
            return;

        DataManager.Get.OnChangeQuizzsDictionary.RemoveListener(Refresh);
        DataManager.Get.OnChangeQuizzResponsesDictionary.RemoveListener(Refresh);
    }

    #endregion

    #region Public

    public override void RefreshPanel()
    {
        base.RefreshPanel();
        Refresh();
    }

    public void Delete(QuizzItem item)
    {
        Quizz quizz = item.Quizz;
        if (quizz == null)
            return;

        PopupCanvas.Get.YesNo.SetYesNoAction(() => DeleteResponses(quizz));
        PopupCanvas.Get.ShowYesNo(CONFIRM_DELETE_QUIZZ_KEY, quizz.Title);
    }

    /// <summary>
    /// The application has no quiz editor (DataManager has no quiz update), so nothing is done.
    /// </summary>
    public void UpdateQuizz(QuizzItem item)
    {
        Debug.LogWarning("No quiz editor: quiz " + (item.Quizz != null ? item.Quizz.Id.ToString() : "?") + " is not modified", this);
    }

    #endregion

    #region Private

    private void Refresh()
    {
        Clear();

        Project project = DataManager.Get.CurrentUser.CurrentProject;
        if (project == null)
            return;

        foreach (Quizz quizz in DataManager.Get.GetQuizzs())
        {
            if (quizz.IdProject != project.Id)
                continue;

            QuizzItem item = Instantiate(PrefabQuizz, Content);
            item.QuizzPanel = this;
            item.Init(quizz.Id);
            mItems.Add(item);
        }
    }

    private void Clear()
    {
        foreach (QuizzItem item in mItems)
        {
            if (item)
                Destroy(item.gameObject);
        }
        mItems.Clear();
    }

    /// <summary>
    /// The responses go first, as they refer to the quiz; a quiz without responses goes straight
    /// to its own delete.
    /// </summary>
    private void DeleteResponses(Quizz quizz)
    {
        List<QuizzResponse> responses = DataManager.Get.GetQuizzResponses(quizz.Id);
        if (responses.Count == 0)
        {
            DeleteQuizz(quizz);
            return;
        }

        PopupCanvas.Get.ShowWaiting("[DELETE_QUIZZ_RESPONSES]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => DeleteQuizz(quizz));
            DataManager.Get.DeleteQuizzResponses(responses);
        });
    }

    private void DeleteQuizz(Quizz quizz)
    {
        PopupCanvas.Get.ShowWaiting("[DELETE_QUIZZ]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => RemoveRow(quizz));
            DataManager.Get.DeleteQuizz(quizz);
        });
    }

    private void RemoveRow(Quizz quizz)
    {
        for (int i = mItems.Count - 1; i >= 0; i--)
        {
            if (mItems[i].Quizz == quizz)
            {
                Destroy(mItems[i].gameObject);
                mItems.RemoveAt(i);
            }
        }
    }

    #endregion
}
