/*
 * Lets the user pick a destination space from a dropdown and hands its id to Click_event. Display
 * fills the dropdown with every space except the current one, behind a localized "none"
 * placeholder at index 0. Update keeps the validate button disabled while that placeholder is
 * selected. A space created through NewSpacePanel triggers a reload that selects the last entry.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIListSpaceGoTo : MonoBehaviour
{
    public TMP_Dropdown Spaces;
    public Button ValidateBtn;
    public UINewSpace NewSpacePanel;
    public UnityAction<int> Click_event { get; set; }
    /// <summary>
    /// Matches the dropdown options index for index: entry 0 is the placeholder id 0, and the rest
    /// are space ids.
    /// </summary>
    private List<int> mListIdSpace;

    private int mIdCurrentSpace;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {    
        // Option 0 is the placeholder and is never a valid choice.
        if (Spaces.value == 0)
        {
            ValidateBtn.interactable = false;
        }else
        {
            ValidateBtn.interactable = true;
        }
    }

    public void Display(int idCurrentSpace)
    {
        mIdCurrentSpace = idCurrentSpace;
        LoadSpace(); 
        gameObject.SetActive(true);
        NewSpacePanel.Hide();
    }

    public void Validate()
    {
        // Click_event must be set before Validate is used; the panel hides after invoking it.
        Click_event.Invoke(mListIdSpace[Spaces.value]);
        gameObject.SetActive(false);
    }

    public void NewSpaceBtn()
    {
        NewSpacePanel.Show();
        NewSpacePanel.SaveAction_Callback = UpdateListSpace;
    }

    public void UpdateListSpace()
    {
        NewSpacePanel.Hide();
        NewSpacePanel.SaveAction_Callback = null;
        LoadSpace(true);
    }

    private void LoadSpace(bool setLastSpace = false)
    {
        Spaces.ClearOptions();
        // Spaces are sorted by Id. For example, spaces 1, 2, 3 with current space 2 give options
        // none, 1, 3 and ids 0, 1, 3.
        List<KeyValuePair<int, DataSql.Space>> spaces = DataManager.Get.Spaces.OrderBy(x => x.Value.Id).ToList();
        List<string> listName = new List<string>();
        mListIdSpace = new List<int>();
        mListIdSpace.Add(0);
        listName.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));
        foreach (var data in spaces)
        {
            if (data.Value.Id != mIdCurrentSpace)
            {
                mListIdSpace.Add(data.Value.Id);
                listName.Add(data.Value.Name);
            }
        }
        Spaces.AddOptions(listName);
        if (setLastSpace)
        {
            // The last option holds the highest Id among the listed spaces.
            Spaces.value = Spaces.options.Count - 1;
        }else
        {
            Spaces.value = 0;
        }
    }
}
