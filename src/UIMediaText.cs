/*
 * Activates itself and shows the given hotspot's text in Txt.
 */
using DataSql;
using UnityEngine;
using UnityEngine.UI;

public class UIMediaText : MonoBehaviour
{
	public Text Txt;

	public void Init(Hotspot hotspot)
    {
		gameObject.SetActive(true);
		Txt.text = hotspot.Text;
    }
}
