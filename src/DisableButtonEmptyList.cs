using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behaviour with no members of its own.
/// </summary>
public class DisableButtonEmptyList : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
