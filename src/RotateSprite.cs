/*
 * Spins the object every frame around AxeRotation at Speed degrees per second. Each axis component
 * is first clamped to the range -1..1.
 */
using UnityEngine;

public class RotateSprite : MonoBehaviour
{
    public float Speed; // degrees per second
    public Vector3 AxeRotation;


    // Update is called once per frame
    void Update()
    {
        CheckAxeRotation();

        // Multiplying by deltaTime keeps the turn rate independent of frame rate.
        transform.Rotate(AxeRotation, Speed * Time.deltaTime);
    }

    private void CheckAxeRotation() 
    {

        AxeRotation.x = Mathf.Clamp(AxeRotation.x, -1, 1);
        AxeRotation.y = Mathf.Clamp(AxeRotation.y, -1, 1);
        AxeRotation.z = Mathf.Clamp(AxeRotation.z, -1, 1);
    }
}
