/*
 * Shows the actions of one selected hotspot line, either as a list of instantiated line prefabs or
 * as a no-action panel for text hotspots and video media. Show resets the view and rebuilds it
 * from the hotspot's action list. The action panel and each line call back into DisplayAction,
 * SaveNewAction and RemoveAction, which change the hotspot's data first, then refresh the space
 * panel, then update the matching UI line. mListActions mirrors the instantiated lines and is the
 * lookup used to update, lock or remove them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIListActions : MonoBehaviour
{
    public UIActionPanel ActionPanel;
    public GameObject PanelNoAction;
    public GameObject PanelListActions;
    public UILineAction PrefabLineAction;
    public GameObject Content;
    public UISpacePanel SpacePanel;
    public Button AddActionBtn;

    /// <summary>
    /// Hotspot line passed to the last Show call; the add, save, remove and display callbacks all
    /// act on its Hotspot, so they need Show to have run with a non-null line.
    /// </summary>
    UILineHotspot mLineHotspot;
    List<UILineAction> mListActions;
    /*********************************************************
     * API Public
     *********************************************************/
    //------------------------------------------------------------------
    public void Show(UILineHotspot lineHotspot)
    {
        mLineHotspot = lineHotspot;

        // Clear runs before the null check, so Show(null) leaves both panels and the action panel
        // hidden with no lines.
        Clear();

        if(lineHotspot == null)
            return;
        
        // A media lookup that returns null fails the pattern, so such a hotspot falls through to
        // the action list; only text hotspots or media of the video type get the no-action panel.
        if(lineHotspot.Hotspot.IsText || (DataManager.Get.GetMedia(lineHotspot.Hotspot.IdMedia) is { } m && 
            m.IdMediaType == DataManager.Get.GetIdMediaType(DataSql.eMediaType.VIDEO)))
        {
            DisplayNoAction();
        }
        else
        {
            DisplayListAction(lineHotspot.Hotspot);
        }

        ActionPanel.ListAction = this;    
    }

    //------------------------------------------------------------------
    public void LockControl(bool value)
    {
        AddActionBtn.interactable = !value;
        
        foreach (var line in mListActions)
            line.LockControl(value);
    }

    /*********************************************************
     * Callback des UI
     *********************************************************/
    //------------------------------------------------------------------
    public void AddNewAction_Click()
    {
        DisplayActionPanel();
    }

    /*********************************************************
     * CallBack des Actions
     *********************************************************/
    //------------------------------------------------------------------
    public void DisplayAction(DataSql.Action action)
    {
        ActionPanel.ShowAction(mLineHotspot.Hotspot, action);
    }

    //------------------------------------------------------------------
    public void SaveNewAction(DataSql.Action newAction)
    {
        mLineHotspot.Hotspot.ListActions.Add(newAction);
        SpacePanel.Refresh(mLineHotspot.Hotspot, true);
        GenerateAction(newAction);
    }

    //------------------------------------------------------------------
    public void RemoveAction(DataSql.Action action)
    {
        mLineHotspot.Hotspot.ListActions.Remove(action);
        SpacePanel.Refresh(mLineHotspot.Hotspot, true);
        RemoveActionInList(action);
    }

    /*********************************************************
     * privé
     *********************************************************/
    void DisplayActionPanel()
    {
        ActionPanel.Show(mLineHotspot.Hotspot);
    }

    void DisplayNoAction()
    {
        PanelNoAction.SetActive(true);
    }

    void DisplayListAction(DataSql.Hotspot hotspot)
    {
        PanelListActions.SetActive(true);

        if(hotspot.ListActions == null || hotspot.ListActions.List == null || hotspot.ListActions.List.Count == 0)
            return;

        foreach (var action in hotspot.ListActions.List)
        {
            GenerateAction(action);
        }
    }

    void GenerateAction(DataSql.Action action)
    {
        // Matching uses == on the action, so saving an action that already has a line re-runs
        // Setup on that line instead of adding a duplicate.
        var line = mListActions.Find(x => x.Action == action);

        if (line != null)
        {
            line.Setup(action);
            return;
        }

        
        line = Instantiate(PrefabLineAction, Content.transform);
        line.LineHotspot = mLineHotspot;
        line.ListAction = this;
        line.Setup(action);
        mListActions.Add(line);
    }

    void Clear()
    {
        foreach (Transform t in Content.transform)
            Destroy(t.gameObject);

        PanelNoAction.SetActive(false);
        PanelListActions.SetActive(false);
        ActionPanel.gameObject.SetActive(false);

        // Destroy takes effect at the end of the frame, so the old children may still sit under
        // Content for now; the fresh list keeps them out of later lookups and locking.
        mListActions = new List<UILineAction>();
    }

    void RemoveActionInList(DataSql.Action action)
    {
        foreach (var line in mListActions)
        {
            if(line.Action == action)
            {
                Destroy(line.gameObject);
                mListActions.Remove(line);
                // Returning right after Remove keeps the foreach from advancing over a list it has
                // just changed, which would throw.
                return;
            }
        }
    }
}
