/*
 * Exposes Application.Quit as a public method, for example for a button's click event.
 */
using UnityEngine;

public class QuitApplication : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }
}
