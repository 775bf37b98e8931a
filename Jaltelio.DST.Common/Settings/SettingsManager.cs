/*
 * Loads every .json file under a set of directories into one shared JObject keyed by top-level
 * property name, and hands out one settings provider per concrete SettingsRoot type, each reading
 * its own named property of that object. File system observers on each directory trigger a rescan
 * on any file action, and files whose last write time has not advanced are skipped. After a file
 * is merged, the source for each of its top-level properties is notified so that the matching
 * provider rebuilds its typed settings. The constructor loads the files first and only then
 * creates the providers, so each provider starts from the file data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.IO;
using Jaltelio.DST.IO.Observation;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Settings {
    public class SettingsManager: DisposableBase {
        // パスの配列
        private string[] directoryPaths;
        /// <summary>
        /// Each observer is subscribed to OnFileAction when created and unsubscribed and disposed
        /// in OnDispose.
        /// </summary>
        private FileSystemObserver[] observers;
        private readonly object settingsLock = new object();
        /// <summary>
        /// Last write time in UTC, kept per full file path; a file is read again only when its
        /// current write time is later.
        /// </summary>
        private readonly Dictionary<string, DateTime> fileTimestamps = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, JObjectPropertySettingsSource> settingsSources = new Dictionary<string, JObjectPropertySettingsSource>();
        private readonly Dictionary<Type, ISettingsProvider> settingsProvidersByType = new Dictionary<Type, ISettingsProvider>();
        private readonly Dictionary<string, ISettingsProvider> settingsProvidersByName = new Dictionary<string, ISettingsProvider>();
        /// <summary>
        /// Merged content of all loaded files; a file loaded later replaces a top-level property of
        /// the same name from an earlier file.
        /// </summary>
        private readonly JObject jRootContainer = new JObject();
        // コンストラクタ
        public SettingsManager(params string[] directoryPaths) {
            // パスの配列の初期化
            this.directoryPaths = directoryPaths.WhereNotNull().ToArray();
            // 監視の初期化
            this.observers = this.directoryPaths.Select(p => {
                var observer = new FileSystemObserver(p, true);
                observer.FileAction += this.OnFileAction;
                return observer;
            }).ToArray();
            // 設定のロード(設定ファイルの読み込み)
            this.LoadRoots();
            // 設定の初期化
            this.InitializeSettingsRoots();
        }
        
        // 後から設定フォルダを追加する(既存のプロバイダーにも反映される)
        public void AddDirectories(params string[] paths)
        {
            // Except drops paths already watched and repeats within this call, so each directory
            // gets a single observer.
            var added = paths.WhereNotNull().Except(this.directoryPaths).ToArray();
            var addedObservers = added.Select(p => {
                var observer = new FileSystemObserver(p, true);
                observer.FileAction += this.OnFileAction;
                return observer;
            }).ToArray();
            this.directoryPaths = this.directoryPaths.Concat(added).ToArray();
            this.observers = this.observers.Concat(addedObservers).ToArray();
            // Rescans all directories, not only the new ones; the timestamp check turns files that
            // are already loaded into a no-op.
            this.LoadRoots();
        }

        public SettingsRoot GetSettingsRoot(string name)
        {
            // Returns null when no provider has been created under that name.
            return this.settingsProvidersByName.GetValueOrDefault(name)?.GetSettings();
        }
        
        public SettingsProvider<TSettings> GetProvider<TSettings>() where TSettings: SettingsRoot, new()
        {
            lock (this.settingsLock)
            {
                return (SettingsProvider<TSettings>) this.settingsProvidersByType.GetValue(typeof(TSettings), () =>
                {
                    var name = SettingsProvider<TSettings>.Name;
                    // Reuses a source that file loading may already have created for this name, so
                    // later reloads notify this provider.
                    var settingsProvider = new SettingsProvider<TSettings>(this.settingsSources.GetValue(name, () =>
                    {
                        return new JObjectPropertySettingsSource(this.jRootContainer, name);
                    }));
                    // Add throws if another settings type has already produced the same name.
                    this.settingsProvidersByName.Add(name, settingsProvider);
                    return settingsProvider;
                });
            }
        }

        protected override void OnDispose() {
            // 監視終了
            foreach (var observer in this.observers) {
                observer.FileAction -= this.OnFileAction;
                observer.Dispose();
            }
            // 親クラスの処理を呼ぶ
            base.OnDispose();
        }
        
        private void LoadRoots()
        {
            // Files are listed outside the lock and merged inside it, directory by directory, in
            // the order GetFiles returns them.
            var fileInfos = this.directoryPaths.Select(DirectoryHelper.Get).SelectMany(d => d.GetFiles("*.json", SearchOption.AllDirectories)).ToArray();
            lock (this.settingsLock)
            {
                foreach (var f in fileInfos)
                {
                    this.LoadRootsFromFile(f);
                }
            }
        }
        
        private void LoadRootsFromFile(FileInfo fileInfo)
        {
            try {
                // ファイルを読むかどうかを判定する
                if (
                    this.fileTimestamps.TryGetValue(fileInfo.FullName, out var loadedTimestamp) &&
                    loadedTimestamp >= fileInfo.LastWriteTimeUtc
                ) {
                    return;
                }
                // 設定をロードする
                this.LogInfo($"Loading settings from file: \"{fileInfo.FullName}\".");
                var jRoot = JsonHelper.Load<JObject>(fileInfo.FullName, false);
                // 設定を適用する
                foreach (var jProperty in jRoot.Properties()) {
                    this.jRootContainer[jProperty.Name] = jProperty.Value;
                }
                // The timestamp is recorded before notifying, so a failing listener does not cause
                // a reload. A parse failure above records no timestamp, so the next scan retries
                // that file.
                this.fileTimestamps[fileInfo.FullName] = fileInfo.LastWriteTimeUtc;
                // 通知する
                foreach (var jProperty in jRoot.Properties()) {
                    // A property that no provider has asked for yet still gets a source here, and
                    // a later GetProvider call picks it up.
                    var source = this.settingsSources.GetValue(jProperty.Name, () => {
                        return new JObjectPropertySettingsSource(this.jRootContainer, jProperty.Name);
                    });
                    try {
                        // Listener errors are ignored so that the remaining properties are still
                        // notified.
                        source.NotifyChanged();
                    } catch {}
                }
            } catch (Exception e) {
                this.LogError($"Failed to load settings from file: \"{fileInfo.FullName}\". Reason: {e.Message}");
            }
        }

        // ファイルアクションが実行された時に呼ばれる。
        private void OnFileAction(object sender, FileActionEventArgs e) {
            // Any change under any watched directory rescans all of them.
            this.LoadRoots();
        }
        
        // 設定のロード
        private void InitializeSettingsRoots()
        {
            // 設定の列挙
            var settingsTypes = AssemblyHelper.GetTypes().Where(t => t.Is<SettingsRoot>() && !t.IsAbstract).ToArray();

            // 初期化メソッドを取得
            var getProviderMethod = this.GetType().GetMethod(nameof(this.GetProvider));

            // Reflection is needed because the types are found at run time; each Invoke creates
            // the provider, which reads its settings immediately.
            foreach (var t in settingsTypes) {
                // 初期化する(ここで初めてプロパティがロードされ、リスナーが実行される)
                // メソッドに具体的な設定クラスを型変数として設定して呼び出す
                getProviderMethod.MakeGenericMethod(t).Invoke(this, null);
            }
        }
    }
}
