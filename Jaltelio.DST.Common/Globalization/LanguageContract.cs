/*
 * Serialized shape of a language: a display name, an id and a table of strings keyed by string id,
 * from which Language is built.
 */
using System.Collections.Generic;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Globalization
{
    [Contract(1, 0)]
    public class LanguageContract
    {
        //  Properties
        //
        public string Name { get; set; }

        public string Id { get; set; }

        public Dictionary<string, string> Strings { get; set; }
    }
}
