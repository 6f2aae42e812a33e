/*
 * A form for creating or renaming a category. One of the two Show methods opens it, fills in the
 * title and name, and stores a callback. Save then builds a new Category or edits an existing one
 * and passes it to that callback. The save button stays disabled while the name is empty.
 */
using DataSql;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CategoryPanel : MonoBehaviour
{
    public TMP_Text Title;
    public TMP_InputField Name;
    public Button SaveBtn;

    public const string ADD_CATEGORY_KEY = "[CATEGORY_ADD]";
    public const string UPDATE_CATEGORY_KEY = "[CATEGORY_UPDATE]";

    private int mIdCategory;
    private UnityAction<Category> mAction;

    private void Start()
    {
        
    }

    private void Update()
    {
        // Checked every frame, so the button follows the field as the user types.
        if (string.IsNullOrEmpty(Name.text))
        {
            SaveBtn.interactable = false;
            return;
        }

        SaveBtn.interactable = true;
    }

    public void ShowAddCategory(UnityAction<Category> action)
    {
        gameObject.SetActive(true);

        UpdateTitle(true);
        Name.text = "";
        // -1 marks add mode, and Save checks it to build a new Category owned by the current user
        // instead of loading one.
        mIdCategory = -1;
        mAction = action;
    }

    public void ShowUpdateCategory(int idCategory, UnityAction<Category> action)
    {
        gameObject.SetActive(true);

        Category category = DataManager.Get.GetCategory(idCategory);

        UpdateTitle(false);
        Name.text = category.Name;
        mIdCategory = idCategory;
        mAction = action;
    }

    public void Save()
    {
        if (mAction != null)
        {
            Category category;
            if (mIdCategory != -1) { 
                category = DataManager.Get.GetCategory(mIdCategory);
                // Save writes nothing to the data store itself; only the callback receives the
                // renamed or new Category.
                category.Name = Name.text;
            }
            else category = new Category(Name.text, DataManager.Get.CurrentUser.Data.Id);

            mAction.Invoke(category);
        }
    }

    private void UpdateTitle(bool isAddPanel)
    {
        if (isAddPanel)
        {
            Title.text = LocalizationManager.Get.GetValue(ADD_CATEGORY_KEY);
        }
        else
        {
            Title.text = LocalizationManager.Get.GetValue(UPDATE_CATEGORY_KEY);
        }
    }
}
