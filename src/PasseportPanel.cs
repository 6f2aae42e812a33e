/*
 * Collects a first name, last name and date for a given user id in a panel. It then opens the
 * server's passeport page in the browser, with those values and the current user's id in the query
 * string.
 */
using UI.Dates;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasseportPanel : MonoBehaviour
{
    [SerializeField] public DatePicker DatePicker;
    [SerializeField] public TMP_InputField LastName;
    [SerializeField] public TMP_InputField FirstName;
    [SerializeField] public InputField CurrentDate;
    [SerializeField] public TMP_Text Title;

    /// <summary>
    /// Placeholders in order: target user id, current user id, first name, last name, date.
    /// </summary>
    private const string URL = "Php/passeport.php?id_user={0}&id_formator={1}&firstname={2}&lastname={3}&date={4}";
    private const string TitleText = "Passeport sécurité du ";


    public int IdUser { get; set; }
    private void Start()
    {
        
    }

    public void Hide()
    {
        DatePicker.Hide();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears every field and hides the date picker on each show, so values entered for a previous
    /// user do not carry over.
    /// </summary>
    public void Show(int idUser, string name)
    {
        IdUser = idUser;
        Title.text = TitleText + name;
        LastName.text = "";
        FirstName.text = "";
        CurrentDate.text = "";
        DatePicker.Hide();
        gameObject.SetActive(true);
    }
    

    public void OpenUrl()
    {
        // The server base, a slash and URL are joined before formatting, so only URL's
        // placeholders are filled.
        Application.OpenURL(string.Format(MainManager.Get.URLMainServer + "/" + URL, IdUser, DataManager.Get.CurrentUser.Data.Id, FirstName.text, LastName.text, CurrentDate.text));
        Hide();
    }
}
