/*
 * Serializable enum of three alignments; CENTER, declared first, takes the default value zero.
 */
using System;

namespace DataSql
{
    [Serializable]
    public enum eFontAlignement { CENTER, LEFT, RIGHT }
}
