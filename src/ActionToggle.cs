/*
 * Attaches a hotspot action type, set in the Inspector, to a game object.
 */
using UnityEngine;

public class ActionToggle : MonoBehaviour
{
    public DataSql.eActionHotspot Type;
}
