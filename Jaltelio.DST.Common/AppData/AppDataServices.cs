/*
 * Exposes two file-backed settings stores. One lives under the machine-wide common application
 * data folder and one under the current user's application data folder, each in a subfolder named
 * by AppName.
 */
using System;
using System.Diagnostics;
using System.IO;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.AppData
{
    [Export(new[] { typeof(IAppDataServices) }, LifeStyle = ComponentLifeStyle.Singleton)]
    public class AppDataServices : IAppDataServices
    {
        public AppDataServices()
        {
            CreateCollections();
        }

        // The folders are named after the application, so they follow AppName.
        public string AppName
        {
            get => appName;
            set
            {
                // Setting AppName replaces both collections with new instances that point at the
                // new folders. References taken earlier keep their old DirectoryPath, because it
                // cannot change after construction.
                appName = value;
                CreateCollections();
            }
        }

        public IAppDataCollection Global { get; private set; }

        public IAppDataCollection User { get; private set; }

        private string appName;

        private void CreateCollections()
        {
            this.Global = new FileBasedAppDataCollection(CreateSettingsFolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)));
            this.User = new FileBasedAppDataCollection(CreateSettingsFolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)));
        }

        private string CreateSettingsFolderPath(string rootPath)
        {
            // Until AppName is set, the subfolder falls back to the running process name. For
            // example, a process named Tool gives <root>\Tool.
            return Path.Combine(rootPath, AppName ?? Process.GetCurrentProcess().ProcessName);
        }
    }
}
