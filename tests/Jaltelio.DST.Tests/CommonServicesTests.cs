/*
 * Tests the shared services that the component catalog provides. These cover dependency injection
 * with imports, initializers and lifestyles; JSON settings that reload when their file changes;
 * localized strings; per-application user data; scheduled callbacks; keyed LINQ helpers; and
 * versioned contract files. All tests in the class share one container, built lazily by scanning
 * assemblies, so a singleton resolved in one test is the same object in another. FindContent
 * locates the repository's Content folder for language and product files, and NewTempDirectory
 * gives each file-based test its own folder. Config.Initialize and SelectLanguage act on state
 * that lasts beyond a single test.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Scheduling;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Versioning;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class CommonServicesTests
    {
        /// <summary>
        /// Lazy uses its thread-safe default mode, so the scan and build happen once even if tests
        /// resolve from the container concurrently.
        /// </summary>
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            // The pattern must also match the test assembly, or the exported nested test classes
            // below would not be registered and the injection test would fail.
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            return builder.Build();
        });

        // The repository's Content, above the test output or above this source file (scratch builds).
        internal static DirectoryInfo FindContent([System.Runtime.CompilerServices.CallerFilePath] string sourcePath = null)
        {
            // The test's base directory is tried first, then the folder of the calling source
            // file, which the compiler fills in. Each chain is walked up to the root, where Parent
            // is null.
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(sourcePath) })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    // A folder counts as the repository only if its Content folder holds the
                    // marker file. For example, a base directory of repo/tests/bin/Debug climbs
                    // three levels to repo and returns repo/Content.
                    if (File.Exists(Path.Combine(d.FullName, "Content", "JaltelioDSTContentKey")))
                        return new DirectoryInfo(Path.Combine(d.FullName, "Content"));
                }
            }

            // Reached only when neither the output path nor the source path has the marker above
            // it.
            throw new DirectoryNotFoundException("Content");
        }

        private static DirectoryInfo NewTempDirectory()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a fresh folder
            // and tests never see each other's files.
            var directory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "dst-tests-" + Guid.NewGuid().ToString("N")));
            directory.Create();
            return directory;
        }

        /// <summary>
        /// The imports are private readonly fields on a base class, so the scan has to inject
        /// inherited non-public fields as well.
        /// </summary>
        public class TestServiceBase
        {
            [Import(true)]
            private readonly IVersioningServices baseImport;

            /// <summary>
            /// IDisposable has no registration; with allowDefault the field stays null instead of
            /// failing the resolve.
            /// </summary>
            [Import(allowDefault: true)]
            private readonly IDisposable missing;

            public IVersioningServices BaseImport => baseImport;

            public IDisposable Missing => missing;
        }

        /// <summary>
        /// The singleton lifestyle makes two resolves return the same instance, which the test
        /// asserts.
        /// </summary>
        [Export(LifeStyle = ComponentLifeStyle.Singleton)]
        public class TestService : TestServiceBase
        {
            [Import(Required = true)]
            private readonly TestPart part;

            public TestPart Part => part;

            public ISchedulingServices Initialized { get; private set; }

            /// <summary>
            /// The initializer's parameter is resolved from the container. Initialized is non-null
            /// only if both imports were already set, so the test's check also proves that
            /// initializers run after field injection.
            /// </summary>
            [Initialize]
            private void Initialize(ISchedulingServices schedulingServices)
            {
                Initialized = Part != null && BaseImport != null ? schedulingServices : null;
            }

            /// <summary>
            /// A private nested export is still registered; the test finds it by reflection because
            /// it cannot name the type.
            /// </summary>
            [Export]
            private class PrivatePart
            {
            }
        }

        /// <summary>
        /// Without a lifestyle, each resolve of this part gives a new instance, as the NotSame
        /// assertion shows.
        /// </summary>
        [Export]
        public class TestPart
        {
            public string Setup { get; set; }
        }

        /// <summary>
        /// Not exported, so the container cannot build it, and resolving TestRequiresMissing must
        /// throw.
        /// </summary>
        public class TestNeedsMissing
        {
        }

        [Export]
        public class TestRequiresMissing
        {
            [Import(true)]
            private readonly TestNeedsMissing missing;
        }

        [Fact]
        public void ScannedContainerInjectsInitializesAndHonoursLifeStyles()
        {
            var service = container.Value.Resolve<TestService>();

            Assert.NotNull(service.BaseImport);
            Assert.NotNull(service.Part);
            Assert.Null(service.Missing);
            Assert.Same(container.Value.Resolve<ISchedulingServices>(), service.Initialized);
            Assert.Same(service, container.Value.Resolve<TestService>());
            Assert.NotSame(container.Value.Resolve<TestPart>(), container.Value.Resolve<TestPart>());
            Assert.True(container.Value.IsRegistered(typeof(TestService).GetNestedType("PrivatePart", System.Reflection.BindingFlags.NonPublic)));
            // This overload runs the callback on the new instance before returning it, so Setup is
            // already "set".
            Assert.Equal("set", container.Value.Resolve<TestPart>(p => p.Setup = "set").Setup);
            Assert.ThrowsAny<Exception>(() => container.Value.Resolve<TestRequiresMissing>());
        }

        /// <summary>
        /// The values come from the "CommonTest" section of the settings file. Any property the
        /// file leaves out keeps its initializer value.
        /// </summary>
        public class CommonTestSettings : SettingsRoot<CommonTestSettings>
        {
            /// <summary>
            /// The range check is what rejects the value 500 later in the test, so the last good
            /// value stays in effect.
            /// </summary>
            [Range(0, 100)]
            public int Value { get; set; } = 1;

            /// <summary>
            /// The default text refers to this same setting, which is the input for the expand-once
            /// case.
            /// </summary>
            public string Folder { get; set; } = "$(CommonTest.Folder)";

            public string Copy { get; set; }
        }

        [Fact]
        public void SettingsSectionLoadsFromFileFollowsChangesAndRejectsInvalidValues()
        {
            var directory = NewTempDirectory();
            var file = Path.Combine(directory.FullName, "test.json");
            File.WriteAllText(file, "{ \"CommonTest\": { \"Value\": 5 } }");

            // Settings are read from every file in the folder given here, so the section written
            // above is loaded before the first read.
            Config.Initialize(null, directory.FullName);
            Assert.Equal(5, CommonTestSettings._.Value);

            using (var changed = new ManualResetEventSlim())
            {
                // The handler is removed after the wait so it cannot fire for the later invalid
                // write, when the event is disposed.
                EventHandler handler = (s, e) => changed.Set();
                CommonTestSettings.Changed += handler;
                // A value referring to a value that holds a reference itself is expanded once.
                File.WriteAllText(file, "{ \"CommonTest\": { \"Value\": 7, \"Copy\": \"in $(CommonTest.Folder)\" } }");
                // Change detection runs in the background, so the test waits up to ten seconds for
                // Changed instead of reading the value at once.
                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
                CommonTestSettings.Changed -= handler;
            }

            Assert.Equal(7, CommonTestSettings._.Value);
            // Copy's reference is replaced by Folder's value, which is the reference text itself.
            // That text is not expanded again, so the result looks unchanged and the expansion
            // cannot loop.
            Assert.Equal("in $(CommonTest.Folder)", CommonTestSettings._.Copy);

            File.WriteAllText(file, "{ \"CommonTest\": { \"Value\": 500 } }");
            // No Changed event is awaited for a rejected file, so a fixed two-second sleep gives
            // the watcher time to see and refuse the value 500.
            Thread.Sleep(2000);
            Assert.Equal(7, CommonTestSettings._.Value);
        }

        [Fact]
        public void StringsResolveInEveryKeyFormAndInASecondLanguage()
        {
            var languageServices = container.Value.Resolve<ILanguageServices>();
            // Initialize takes the built-in strings from the LanguageStrings type and the other
            // languages from the Content Languages folder.
            languageServices.Initialize(typeof(LanguageStrings), FindContent().GetDirectory("Languages"));

            Assert.Equal("Error", languageServices.GetString("Error"));
            // A u_ code key resolves to the same text as the named key.
            Assert.Equal("Error", languageServices.GetString("u_000097"));
            // In the "#code|text" form, the text after the bar is the result.
            Assert.Equal("A value is required.", languageServices.GetString("#u_009999|A value is required."));
            Assert.Equal("Some plain text", languageServices.GetString("Some plain text"));
            // Text that is not a known key comes back unchanged and is recorded as a loose string.
            Assert.Contains("Some plain text", languageServices.GetLooseStrings());
            // Format looks up the key and then inserts the argument, so "x" appears quoted inside
            // the English sentence.
            Assert.Equal("See DST logs in \"x\".", languageServices.Format("SeeDSTLogs", "x"));
            Assert.Contains("Deutsch", languageServices.LanguageNames);

            var changed = false;
            languageServices.LanguageChanged += (s, e) => changed = true;
            // LanguageChanged is raised before SelectLanguage returns, so the flag can be checked
            // on the next line.
            languageServices.SelectLanguage("Deutsch");

            Assert.True(changed);
            Assert.Equal("Fehler", languageServices.GetString("Error"));
            // A proxy returns the text of the language selected when ToString is called.
            Assert.Equal("Fehler", languageServices.CreateProxy("Error").ToString());
            languageServices.SelectLanguage("en"); // the choice is kept for the next start

            // A file of a built-in language without strings keeps the built-in ones.
            var languages = NewTempDirectory();
            // The file has only version and name data and no strings section.
            File.WriteAllText(Path.Combine(languages.FullName, "en.json"), "{ \"version\": \"1.0\", \"data\": { \"name\": \"English\", \"id\": \"en\" } }");
            languageServices.Initialize(typeof(LanguageStrings), languages);
            Assert.Equal("Error", languageServices.GetString("Error"));
        }

        [Fact]
        public void AppDataRoundTripsPerApplicationName()
        {
            // A random application name keeps this test's stored values apart from real ones and
            // from other runs.
            var appData = new AppDataServices { AppName = "dst-tests-" + Guid.NewGuid().ToString("N") };
            try
            {
                // An absent key returns the given default.
                Assert.Equal("fallback", appData.User.GetValue("selected-port", "fallback"));
                appData.User.SetValue("selected-port", "/dev/ttyUSB0");
                Assert.Equal("/dev/ttyUSB0", appData.User.GetValue("selected-port", "fallback"));
                // A second instance with the same name reads the stored value, so SetValue
                // persists beyond the object. The factory overload is not called when a value
                // exists.
                Assert.Equal("/dev/ttyUSB0", new AppDataServices { AppName = appData.AppName }.User.GetValue("selected-port", () => "fallback"));
            }
            finally
            {
                // The data lives in a folder named after AppName under the user's application data
                // folder, which is removed even if an assertion fails.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appData.AppName);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ScheduledCallbacksRunUntilCancelled()
        {
            var scheduling = container.Value.Resolve<ISchedulingServices>();
            var repeated = 0;
            var cancelledRuns = 0;
            var cancel = false;

            // The callback runs every 20 ms until the predicate holds. The test expects exactly 3
            // runs, so the predicate is checked before each run: after the third increment it
            // returns true and no fourth run happens.
            scheduling.Schedule(TimeSpan.FromMilliseconds(20), SchedulationMode.Periodic, () => Interlocked.Increment(ref repeated), () => Volatile.Read(ref repeated) >= 3);
            scheduling.Schedule(TimeSpan.FromMilliseconds(50), SchedulationMode.Once, () => cancelledRuns++, () => cancel);
            // The flag is set long before 50 ms pass, so the one-off callback is cancelled before
            // it runs.
            cancel = true;

            // InvokeAsync waits the delay, then returns the callback's result through its task.
            Assert.Equal(42, scheduling.InvokeAsync(TimeSpan.FromMilliseconds(10), async () => 42).Result);
            // A cancel predicate that is already true ends the task as cancelled. Wait wraps that
            // in an AggregateException whose inner exception is a TaskCanceledException.
            Assert.IsType<TaskCanceledException>(Assert.Throws<AggregateException>(() => scheduling.InvokeAsync(TimeSpan.Zero, async () => 42, () => true).Wait(TimeSpan.FromSeconds(5))).InnerException);
            // An exception thrown by the callback becomes the task's fault, again wrapped by Wait.
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => scheduling.InvokeAsync<int>(TimeSpan.Zero, async () => throw new InvalidOperationException()).Wait(TimeSpan.FromSeconds(5))).InnerException);
            // Half a second is far more than the three 20 ms periods, so the periodic job has
            // finished before the counts are checked.
            Thread.Sleep(500);
            Assert.Equal(3, repeated);
            Assert.Equal(0, cancelledRuns);
        }

        [Fact]
        public void KeyedDistinctAndSortByHoldOnEveryUse()
        {
            // Distinct keeps the first element for each key: 1 for odd numbers and 2 for even
            // ones, so 3 and 4 are dropped.
            var firstByParity = new[] { 1, 2, 3, 4 }.Distinct(i => i % 2);
            Assert.Equal(new[] { 1, 2 }, firstByParity.ToArray());
            // Enumerating a second time gives the same result, so the query keeps no state between
            // enumerations.
            Assert.Equal(new[] { 1, 2 }, firstByParity.ToArray());

            var values = new System.Collections.ObjectModel.ObservableCollection<int> { 2, 1, 1, 3, 1 };
            // SortBy reorders the observable collection in place, ascending by the key.
            values.SortBy(i => i);
            Assert.Equal(new[] { 1, 1, 1, 2, 3 }, values);
        }

        /// <summary>
        /// The contract version 1.0 declared here is written as the file's "version" field.
        /// </summary>
        [Contract(1, 0)]
        public class TestContract
        {
            public string Name { get; set; }
        }

        [Fact]
        public void VersionedContractRoundTripsThroughAFile()
        {
            var versioning = container.Value.Resolve<IVersioningServices>();
            var file = Path.Combine(NewTempDirectory().FullName, "contract.json");

            versioning.SaveContract(new TestContract { Name = "site" }, file);

            var json = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("1.0", (string)json["version"]);
            Assert.Equal("site", (string)json["data"]["Name"]);
            Assert.Equal("site", versioning.LoadContract<TestContract>(file).Name);

            // A file whose version is 2.0 does not match the declared 1.0, so the untyped load
            // returns null.
            File.WriteAllText(file, "{ \"version\": \"2.0\", \"data\": { \"Name\": \"x\" } }");
            Assert.Null(versioning.LoadContract(typeof(TestContract), file));
        }
    }
}
