/*
 * Base panel whose visibility is simply its GameObject's active flag. Show and Hide both go
 * through the virtual Display so subclasses can change how showing happens, and IsShow reads
 * activeSelf, ignoring whether parents are active.
 */
using UnityEngine;


using TMPro;

using UnityEngine.UI;


public class UIPanel : MonoBehaviour
{
    public UIManager UIManager
    {
        get;
        set;
    }

    public bool IsShow
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public virtual void Hide()
    {
        Display(false);
    }

    public virtual void Show()
    {
        Display(true);
    }

    public virtual void RefreshPanel()
    {

    }

    protected virtual void Display(bool value)
    {
        gameObject.SetActive(value);
    }
}
