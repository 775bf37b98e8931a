/*
 * A named log column whose declared type decides how raw values are converted. LogColumnTimestamp
 * overrides that conversion.
 */
using System;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Framework.Domain.Logs
{
    public class LogColumn
    {
        public string Name { get; set; }
        public LogColumnType ValueType { get; set; }

        public LogColumn(string name, LogColumnType type)
        {
            Name = name;
            ValueType = type;
        }

        public virtual object ResolveValue(object value)
        {
            // Converts through the Utilities Convert extension to the CLR type chosen below.
            return value.Convert(ResolveClrType());
        }

        private Type ResolveClrType()
        {
            switch(ValueType)
            {
                case LogColumnType.Real:
                    return typeof(double);
                case LogColumnType.Integer:
                    return typeof(int);
                case LogColumnType.Boolean:
                    return typeof(bool);
                // Timestamps convert to long here. String and any unlisted type fall back to
                // string.
                case LogColumnType.Timestamp:
                    return typeof(long);
                case LogColumnType.String:
                default:
                    return typeof(string);
            }

        }
    }
}
