/*
 * Parses a product version name into a number: dots are removed and the rest must be a
 * non-negative integer or "default" (any case), which maps to 0.
 */
using System;

namespace Jaltelio.DST.Services.Domain
{
    public class ProductVersion : ModelBase, Framework.IProductVersion
    {
        public string Name { get; private set; }

        public int Number { get; private set; }

        public ProductVersion(string name)
        {
            Name = name;
            Number = ParseVersion(name);
        }

        private int ParseVersion(string name)
        {
            // "1.2.3" becomes "123" and so Number 123; "Default" becomes "default".
            var version = name.Replace(".", "").ToLower();

            if (IsInvalidInput(version))
            {
                // The exception carries no message; rejected inputs include "0", anything starting
                // with "-", non-numeric text other than "default", and digit strings too large for
                // int.
                throw new ArgumentException();
            }

            return version == "default" ? 0 : int.Parse(version);
        }

        private static bool IsInvalidInput(string name)
        {
            bool InputIsText(string version)
            {
                return !int.TryParse(version, out _);
            }

            bool TextInputIsNotDefault(string version)
            {
                return version != "default";
            }

            bool InputIsZero(string version)
            {
                return version.Length == 1 && version.StartsWith("0");
            }

            return name.StartsWith("-")
                   || InputIsZero(name)
                   || InputIsText(name) && TextInputIsNotDefault(name);
        }
    }
}
