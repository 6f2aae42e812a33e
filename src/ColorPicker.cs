using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens the HSV picker and mirrors the picked colour on the button and, when linked, the font
/// colour.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public GameObject Panel;
    public Button ColorBtn;
    public HSVPicker.ColorPicker DefaultPicker;
    public UIGeneralProperties Properties;

    // Start is called before the first frame update
    void Start()
    {
        DefaultPicker.onValueChanged.AddListener(color =>
        {
            ColorBtn.image.color = color;
            if (Properties)
            {
                Properties.UpdateFontColor(color);
            }
        });
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The picker starts from the button's current colour.
    /// </summary>
    public void ShowPicker()
    {
        Panel.SetActive(true);
        DefaultPicker.CurrentColor = ColorBtn.image.color;
    }
}
