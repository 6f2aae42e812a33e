/*
 * Fills one row of the user list with a user's login, display name and email. Delete and passport
 * clicks go to the owning UIUserPanel, which opens its PasseportPanel for this user id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserItem : MonoBehaviour
{
    [SerializeField] public TMP_Text Login;
    [SerializeField] public TMP_Text Name;
    [SerializeField] public TMP_Text Mail;
    [SerializeField] public Button Passport;

    public UIUserPanel UserPanel { get; set; }
    public int IdUser { get; set; }

    private void Start()
    {
        
    }

    public void Init(DataSql.User user)
    {
        IdUser = user.Id;
        Login.text = user.Login;
        Name.text = user.DisplayName;
        Mail.text = user.Email;
        // Each Init call adds another listener, so the panel opens once per registered listener on
        // a click.
        Passport.onClick.AddListener(OpenPanelpasseport);
    }

    public void DeleteUser()
    {
        UserPanel.Delete(this);
    }

    private void OpenPanelpasseport()
    {
        UserPanel.PasseportPanel.Show(IdUser, Name.text);
    }
}
