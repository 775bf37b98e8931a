/*
 * Resolves UI strings and formatted text through language services fetched anew on each call. A
 * view model can therefore build it before its language services are imported. When no services
 * are available, Get returns the key itself and Format passes the key to string.Format as the
 * format.
 */
using System;
using Jaltelio.DST.Globalization;

namespace Jaltelio.DST.Presentation.ViewModels
{
    /// <summary>
    /// Gives a view model its UI strings (see <see cref="ILanguageServices.GetString"/> for the key forms).
    /// </summary>
    public class StringsProvider
    {
        #region Fields

        private readonly Func<ILanguageServices> getLanguageServices;

        #endregion
        #region Constructors

        public StringsProvider(Func<ILanguageServices> getLanguageServices)
        {
            this.getLanguageServices = getLanguageServices;
        }

        #endregion
        #region Methods

        public string Get(string key)
        {
            var languageServices = this.getLanguageServices();
            // Without language services the key itself is returned, e.g. Get("Save") yields
            // "Save".
            return languageServices == null ? key : languageServices.GetString(key);
        }

        public string Format(string formatterKey, object arg0)
        {
            return this.Format(formatterKey, new[] { arg0 });
        }

        public string Format(string formatterKey, object arg0, object arg1)
        {
            return this.Format(formatterKey, new[] { arg0, arg1 });
        }

        public string Format(string formatterKey, params object[] args)
        {
            var languageServices = this.getLanguageServices();
            // Without language services the key serves as a composite format, so Format("{0}
            // items", 3) gives "3 items".
            return languageServices == null ? string.Format(formatterKey, args) : languageServices.Format(formatterKey, args);
        }

        #endregion
    }
}
