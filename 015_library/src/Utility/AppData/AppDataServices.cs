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
            this.Global = new FileBasedAppDataCollection(CreateSettingsFolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)));
            this.User = new FileBasedAppDataCollection(CreateSettingsFolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)));
        }

        public string AppName { get; set; }

        public IAppDataCollection Global { get; }

        public IAppDataCollection User { get; }

        private string CreateSettingsFolderPath(string rootPath)
        {
            return Path.Combine(rootPath, AppName ?? Process.GetCurrentProcess().ProcessName);
        }
    }
}
