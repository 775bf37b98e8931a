/*
 * Marks a string constant with the id that LanguageServices uses to look up its translations.
 */
using System;

namespace Jaltelio.DST.Globalization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringIdAttribute : Attribute
    {
        //  Constructor
        //
        public StringIdAttribute(
            string id)
        {
            Id = id;
        }


        //  Properties
        //
        public string Id { get; }
    }
}
