/*
 * Moves a target transform along its own forward axis in steps of Incr through up and down
 * buttons. Enable and Disable show or hide the control object together with the buttons, but only
 * when a target is set. Without a target at start, the control object is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleBtn : MonoBehaviour
{
    public float Incr = 0.5f;
    public float MaxDistance = 100f;
    public float MinDistance = 1f;
    public GameObject Obj;
    [SerializeField]
    public Button Up;
    [SerializeField]
    public Button Down;
    private Transform m_Target;
    private Transform m_CenterTransform;
    /// <summary>
    /// Target is checked only once here, so a target assigned later needs Enable to show the
    /// controls again.
    /// </summary>
    private void Start()
    {
        if (Target == null)
        {
            Debug.Log("No target selected");
            Obj.SetActive(false);
        }
    }

    public Transform Target 
    { 
        get => m_Target; set => m_Target = value; 
    }

    public Transform CenterTransform 
    { 
        get => m_CenterTransform; set => m_CenterTransform = value; 
    }

    public void Enable()
    {
        if(Target != null)
        {
            ChangeState(true);
        }
    }
    public void Disable()
    {
        if (Target != null)
        {
            ChangeState(false);
        }
    }

    public void ScaleUpBtn()
    {
        // Translate defaults to local space. Example: with Incr 0.5, each press moves the target
        // 0.5 units toward the direction it faces.
        Target.Translate(Vector3.forward * Incr);
        CheckDistance();
    }
    public void ScaleDownBtn()
    {
        Target.Translate(Vector3.forward * -Incr);
        CheckDistance();
    }

    private void CheckDistance()
    {
        if (CenterTransform != null)
        {

        }
    }

    private void ChangeState(bool value)
    {
        Obj.SetActive(value);
        Up.interactable = value;
        Down.interactable = value;
    }
}
