/*
 * Deferred localized string. It keeps a string id and format arguments, and asks the language
 * services to format them each time Value, ToString or the string conversion is used, so no text
 * is cached.
 */
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Globalization
{
    public class StringProxy
    {
        //  Constructor - Component
        //
        internal StringProxy(
            ILanguageServices languageServices,
            string stringId,
            params object[] args)
        {
            this.languageServices = languageServices;

            Id = stringId;

            this.args = args;
        }


        //  Properties
        //
        public string Id { get; }

        public string Value => languageServices.Format(
                Id,
                ResolveArgs());


        //  Methods
        //
        public override string ToString()
        {
            return Value;
        }


        //  Operators
        //
        public static implicit operator string(
            StringProxy other)
        {
            // A null proxy converts to a null string instead of throwing.
            if (other == null)
                return null;

            return other.ToString();
        }


        //  Implementation
        //
        private object[] ResolveArgs()
        {
            // The arguments are passed through unchanged.
            return args;
        }


        //  Fields
        //
        private readonly ILanguageServices languageServices;
        private object[] args;
    }
}
