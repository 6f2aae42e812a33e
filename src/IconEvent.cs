/*
 * Serializable pair linking an eEventAction value to a Sprite.
 */
using UnityEngine;
using DataSql;

[System.Serializable]
public class IconEvent {
    public eEventAction Type;
    public Sprite Sprite;
}
