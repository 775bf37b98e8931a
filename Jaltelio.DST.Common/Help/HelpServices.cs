/*
 * Exported as a singleton IHelpServices. It maps help context ids to root directories and turns
 * help content into HelpInfo objects through FlowDocumentManager. RegisterHelpContext must run
 * before any lookup. A null context id stands for the "default" context, whose root supplies
 * master.hlp to both CreateHelpAsync and LoadHelpAsync. Both loaders set a ZOOM variable from the
 * UI scaling. LoadHelpAsync also replaces {@key} placeholders with localized strings and reads
 * optional width and height variables.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System;

using Jaltelio.DST.Application;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Help
{
    [Export(typeof(IHelpServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class HelpServices :
        IHelpServices,
        ILoggable
    {
        //  Dependencies
        //
        [Import]
        private readonly IApplicationServices applicationServices;
        [Import]
        private readonly ILanguageServices languageServices;


        //  Constructor
        //
        public HelpServices()
        {
        }


        //  Methods
        //
        public void RegisterHelpContext(
            string contextId,
            DirectoryInfo rootDirectory)
        {
            // Dictionary.Add throws when the context id is already registered or is null.
            rootDirectoriesByContextIds.Add(
                contextId,
                rootDirectory);
        }

        public bool HasHelp(
            string contextId,
            string helpPath)
        {
            // For an unregistered context the path is null, so File.Exists returns false after an
            // error has been logged.
            return File.Exists(CreatePath(
                contextId,
                helpPath));
        }

        public async Task<HelpInfo> CreateHelpAsync(
            string contentXaml,
            double? width = null,
            double? height = null)
        {
            // Ad-hoc content has no base folder, so only the master template is taken from the
            // default context.
            var flowDocumentManager = new FlowDocumentManager(
                CreateUrl(
                    null,
                    "master.hlp"),
                null);

            // The zoom percentage is 90% of the UI scaling, truncated. For example, a scaling of
            // 1.25 gives 112.5, which is stored as 112.
            flowDocumentManager.SetVariable(
                "ZOOM",
                (int)(applicationServices.UIScaling * 0.9 * 100));

            // The caller's XAML is inserted unescaped inside a Paragraph element.
            var flowDocumentInfo = await flowDocumentManager.CreateFlowDocumentAsync(
                $"<Paragraph>{contentXaml}</Paragraph>");

            var helpInfo = new HelpInfo
            {
                Content = flowDocumentInfo.Content
            };

            // Width and height keep HelpInfo's defaults unless values are given.
            if (width != null)
                helpInfo.Width = width.Value;

            if (height != null)
                helpInfo.Height = height.Value;

            return helpInfo;
        }

        public async Task<HelpInfo> LoadHelpAsync(
            string contextId,
            string helpPath)
        {
            // CreateUrl throws NullReferenceException here if the default context or the requested
            // context is unregistered.
            var flowDocumentManager = new FlowDocumentManager(
                CreateUrl(
                    null,
                    "master.hlp"),
                new Uri(CreateUrl(
                    contextId,
                    string.Empty).AbsoluteUri + "/")); // a folder: the help path resolves below it

            flowDocumentManager.SetVariable(
                "ZOOM",
                (int)(applicationServices.UIScaling * 0.9 * 100));

            var flowDocumentInfo = await flowDocumentManager.LoadFlowDocumentAsync(
                helpPath);

            var helpInfo = new HelpInfo
            {
                Content = flowDocumentInfo.Content
            };

            // Each document variable maps a key to a string id. Its {@key} placeholder is replaced
            // by the localized text; for example, a variable title=s1 turns "{@title}" into the
            // language's string for s1.
            foreach (var variable in flowDocumentInfo.Variables)
            {
                helpInfo.Content = helpInfo.Content.Replace(
                    $"{{@{variable.Key}}}",
                    languageServices.GetString(variable.Value));
            }

            // When a width or height variable is present and converts to double, it sets the
            // HelpInfo size. Otherwise it is ignored.
            if (flowDocumentInfo.Variables.TryGetValue("width", out var widthString) &&
                ConversionHelper.TryConvert<double>(out var width, widthString))
            {
                helpInfo.Width = width;
            }

            if (flowDocumentInfo.Variables.TryGetValue("height", out var heightString) &&
                ConversionHelper.TryConvert<double>(out var height, heightString))
            {
                helpInfo.Height = height;
            }

            return helpInfo;
        }


        private Uri CreateUrl(
            string contextId,
            string path)
        {
            var fullPath = CreatePath(
                contextId,
                path);

            if (fullPath != null)
            {
                return new Uri($"file://{fullPath.Replace('\\', '/')}");
            }
            else
                throw new NullReferenceException(nameof(fullPath));
        }

        private string CreatePath(
            string contextId,
            string path)
        {
            // A null context id selects the "default" entry.
            var rootDirectory = rootDirectoriesByContextIds
                .GetValueOrDefault<string, DirectoryInfo>(contextId ?? "default");

            if (rootDirectory == null)
            {
                this.LogError($"Unexpected help context: \"{contextId}\".");
                return null;
            }

            // A null path is treated as empty, which yields the root directory itself.
            return Path.Combine(rootDirectory.FullName, path ?? string.Empty);
        }
        

        //  Fields
        //
        private readonly Dictionary<string, DirectoryInfo> rootDirectoriesByContextIds = new Dictionary<string, DirectoryInfo>();
    }
}
