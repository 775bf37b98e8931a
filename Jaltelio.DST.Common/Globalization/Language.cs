/*
 * Read-only view of one language built from a LanguageContract, giving its name, its id and its
 * strings looked up by string id.
 */
using System.Collections.Generic;

using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Globalization
{
    public class Language
    {
        //  Properties
        //
        public string Name { get; private set; }

        public string Id { get; private set; }


        //  Methods
        //
        public string GetString(
            string stringId)
        {
            // Looked up with GetValueOrDefault, so a missing id returns a default instead of
            // throwing.
            return stringsById.GetValueOrDefault(stringId);
        }


        //  Component - Constructor
        //
        internal Language(
            LanguageContract contract)
        {
            Name = contract.Name;
            Id = contract.Id;

            // The contract's dictionary object itself is stored here.
            stringsById = contract.Strings;
        }


        //  Fields
        //
        private Dictionary<string, string> stringsById;
    }
}
