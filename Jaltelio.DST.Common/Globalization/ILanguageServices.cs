/*
 * Contract for localized strings. It is initialized with a source type and a language directory,
 * and it exposes the available languages and string ids. It can return a string or format one by
 * id, and it can create string proxies. It also switches the current language and raises
 * LanguageChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jaltelio.DST.Globalization
{
	public interface ILanguageServices
	{
		#region properties

		IEnumerable<string> LanguageIds { get; }
		IEnumerable<string> LanguageNames { get; }
		Language CurrentLanguage { get; }
		IEnumerable<string> StringNames { get; }
		IEnumerable<string> StringIds { get; }

		#endregion properties

		#region events

		event EventHandler LanguageChanged;

		#endregion events

		#region methods

		void Initialize(Type sourceType, DirectoryInfo languageDirectory);

		string GetString(string stringId);

		string Format(string stringId, params object[] args);

		StringProxy CreateProxy(string stringId, params object[] args);

		void SelectLanguage(string languageId);

		string[] GetLooseStrings();

		#endregion methods
	}
}
