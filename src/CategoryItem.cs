/*
 * A list row for one category that keeps the category id and forwards button actions to whichever
 * owner initialised it, a media panel or a media detail view. Showing the category goes to
 * whichever owner is set, while delete, modify and add always go to the media panel.
 */
using DataSql;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CategoryItem : MonoBehaviour
{
    public TMP_Text Title;
    public Button ShowBtn;
    public Button UpdateBtn;
    public Button DeleteBtn;
    public Button AddBtn;
    private int mIdCategory;
    private UIMediaPanel mMediaPanel;
    private UIMediaDetail mMediaDetail;
    public void Init(string title, int idCategory, UIMediaPanel panel)
    {
        Title.text = title;
        mIdCategory = idCategory;
        mMediaPanel = panel;
        // Clearing the other owner makes DisplayCategory pick this panel.
        mMediaDetail = null;
    }

    public void Init(string title, int idCategory, UIMediaDetail panel)
    {
        Title.text = title;
        mIdCategory = idCategory;
        mMediaDetail = panel;
        mMediaPanel = null;
    }

    /// <summary>
    /// Delete, Modify and AddCategoryBtn need the UIMediaPanel overload of Init to have been
    /// called.
    /// </summary>
    public void Delete()
    {
        mMediaPanel.DeleteCategory(mIdCategory);
    }

    public void Modify()
    {
        mMediaPanel.UpdateCategoryBtn(mIdCategory);
    }

    public void DisplayCategory()
    {
        if (mMediaPanel)
        {
            mMediaPanel.ShowCategory(mIdCategory, ShowBtn);
        }
        else if (mMediaDetail)
        {
            mMediaDetail.DisplayFiles(mIdCategory, ShowBtn);
        }
    }

    public void AddCategoryBtn()
    {
        mMediaPanel.UpdateMediaCategory(mIdCategory);
    }
}
