/*
 * Displays a user name in a TMP text field through SetName.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class UIUser : MonoBehaviour
{
    [SerializeField] public TMP_Text Username;

    private void Start()
    {

    }

    private void Update()
    {
    }

    public void SetName(string value)
    {
        Username.text = value;
    }
}
