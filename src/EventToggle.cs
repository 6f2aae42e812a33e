/*
 * Attaches an event action type, set in the Inspector, to a game object.
 */
using UnityEngine;

public class EventToggle : MonoBehaviour
{
    public DataSql.eEventAction Type;

}
