/*
 * Serializable enum naming seven hotspot actions, numbered from zero in declared order.
 */
using System;

namespace DataSql
{
    [Serializable]
    public enum eActionHotspot { SHOW_HIDE_HOTSPOT, GO_TO_SPACE, SHOW_HOTSPOT, HIDE_HOTSPOT, PLAY_SOUND, OPEN_URL, OBJECT}
}
