/*
 * Shows a quiz response's text and sets its toggle to the given state.
 */
using UnityEngine;
using UnityEngine.UI;
using DataSql;

public class UIResponse : MonoBehaviour {
    public Text Label;
    public Toggle Toggle;

    public void Setup(QuizzResponse response, bool isChecked) {
        Label.text = response.Response;
        Toggle.isOn = isChecked;
    }
}
