/*
 * Data types a log column can hold. The explicit numbers pin each member, so casting 2 always
 * gives Integer.
 */
using System;

namespace Jaltelio.DST.Framework.Domain.Logs
{
    public enum LogColumnType
    {
        String = 0,
        Real = 1,
        Integer = 2,
        Boolean = 3,
        Timestamp = 4
    }
}
