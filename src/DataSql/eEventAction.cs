/*
 * Serializable enum of three triggers, click, start and timer, numbered from zero.
 */
using System;

namespace DataSql
{
    [Serializable]
    public enum eEventAction { ON_CLICK, ON_START, TIMER }
}
