/*
 * Exercises the domain services of a started container against a throwaway user-data root: product
 * definitions read from content, support-version ordering, sites kept across restarts, and
 * event-log storage, querying and export. Each async test makes its own root and starts one or
 * more containers over it, one after another, resolving a service and checking it only through
 * public calls. Restarting a container over the same root is how persistence is checked. Each
 * container is disposed by its using block before the finally block deletes the root recursively,
 * even when an assertion throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Services.Domain;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class DomainServicesTests
    {
        [Fact]
        public async Task ProductCatalogueCreatesConcertorFromContent()
        {
            // The root is created before the try so that the finally block has a path to delete.
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await DeviceTests.StartAsync(root))
                {
                    var products = container.Resolve<IProductServices>();
                    var meta = products.GetProductMeta("concertor_6020");
                    Assert.Equal("Concertor 6020", meta.Title);

                    var loaded = products.GetProduct("concertor_6020");  // by a saved concertor simulator, if any
                    // The version argument is a folder name under the product. The asserts that
                    // follow check each part of the definition built from it: elements,
                    // serial-number formatting, compatibility conditions, event handlers, layouts,
                    // alarm tables and resetters.
                    var product = await products.CreateProduct(meta, "Default");
                    Assert.Equal("concertor_6020", product.Id);
                    Assert.Equal("Default", product.Version);
                    Assert.Contains(product.DeviceElements, e => e.Name == "MaxSpeed");
                    // Read as a .NET composite format, the two named elements fill the two slots
                    // in order. For example, a high value of 0x12 and a low value of 0x3456 give
                    // 00123456.
                    Assert.Equal("{0:X4}{1:X4}", product.SerialNumberFormatting);
                    Assert.Equal(new[] { "SerialNumberHigh", "SerialNumberLow" }, product.SerialNumberDeviceElementNames);
                    Assert.Single(product.CompatibilityConditions);
                    Assert.Contains(product.EventHandlers, h => h.EventName == "did-connect");
                    Assert.NotEmpty(product.Layouts);
                    Assert.Equal("A01", product.GetAlarmTable("alarms").GetCode(1).Code);
                    Assert.NotNull(product.GetAlarmTable("trips"));  // from Products/Trips.json
                    Assert.Equal("reset-alarms", product.GetAlarmResetter("reset").Event.EventName);
                    // GetProduct must return the instance that was loaded before CreateProduct
                    // ran, when there was one. Otherwise it must return the product CreateProduct
                    // just built.
                    Assert.Same(loaded ?? product, products.GetProduct("concertor_6020"));
                }

                // A copy of the content (its settings are process-wide, so left out) with a product that has no versions, and two more
                // versions of concertor_6020: 1.0.1 whose definition (the shipped complement) declares the conditions, 1.0.2 with no definition.
                var shipped = CommonServicesTests.FindContent();
                // Any file whose path has a folder named Settings is skipped. The check uses
                // separators on both sides, so only a whole path segment matches.
                foreach (var file in shipped.GetFiles("*", SearchOption.AllDirectories).Where(f => !f.FullName.Contains(Path.DirectorySeparatorChar + "Settings" + Path.DirectorySeparatorChar)))
                {
                    // Cutting the shipped root's length off the full name leaves a relative path
                    // that starts with a separator. It is appended by concatenation because
                    // Path.Combine would drop the first part when the second is rooted.
                    var target = new FileInfo(Path.Combine(root, "Content") + file.FullName.Substring(shipped.FullName.Length));
                    // DirectoryInfo.Create also makes any missing parent folders, so nested
                    // content folders are rebuilt however deep the file sits.
                    target.Directory.Create();
                    // CopyTo without overwrite throws if the target exists, so the Content folder
                    // under root must not already hold these files.
                    file.CopyTo(target.FullName);
                }

                var copied = Path.Combine(root, "Content", "Products");
                Directory.CreateDirectory(Path.Combine(copied, "empty_001"));
                // The new meta is another product's meta with the id string replaced. Matching the
                // quoted id changes only exact JSON string values, not longer names that contain
                // it. The result has metadata but no version folder.
                File.WriteAllText(Path.Combine(copied, "empty_001", "empty_001.meta.json"), File.ReadAllText(Path.Combine(copied, "pcm_001", "pcm_001.meta.json")).Replace("\"pcm_001\"", "\"empty_001\""));
                Directory.CreateDirectory(Path.Combine(copied, "concertor_6020", "1.0.1"));
                File.Copy(Path.Combine(copied, "concertor_6020", "Default", "concertor_6020.pc.json"), Path.Combine(copied, "concertor_6020", "1.0.1", "concertor_6020.pd.json"));
                Directory.CreateDirectory(Path.Combine(copied, "concertor_6020", "1.0.2"));
                // This start is given the copied Content folder, so only this container sees the
                // product and the two versions added above.
                using (var container = await DeviceTests.StartAsync(root, new DirectoryInfo(Path.Combine(root, "Content"))))
                {
                    var products = container.Resolve<IProductServices>();
                    // A product with metadata and no version folder yields an empty version list,
                    // not an exception.
                    Assert.Empty(await products.GetProductVersions(products.GetProductMeta("empty_001")));
                    Assert.Single((await products.CreateProduct(products.GetProductMeta("concertor_6020"), "1.0.1")).CompatibilityConditions);
                    // A version folder without a definition makes CreateProduct throw
                    // InvalidOperationException, and the message must name the version.
                    var missing = await Assert.ThrowsAsync<InvalidOperationException>(() => products.CreateProduct(products.GetProductMeta("concertor_6020"), "1.0.2"));
                    Assert.Contains("1.0.2", missing.Message);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SupportVersionsSortNewestFirstByEachNumber()
        {
            // Numeric names are compared part by part as numbers. So 1.1 beats 1.0.10 (second part
            // 1 > 0), and 1.0.10 beats 1.0.9 (10 > 9), where string order would put 1.0.10 below
            // 1.0.9. Default goes last, and a name like latest is rejected with ArgumentException.
            var sorted = ProductHelper.GetVersionNamesByPriorityOrder(new[] { "1.0.9", "Default", "1.0.10", "1.1", "1.0.3" });

            Assert.Equal(new[] { "1.1", "1.0.10", "1.0.9", "1.0.3", "Default" }, sorted.Select(v => v.Name));
            Assert.Throws<ArgumentException>(() => ProductHelper.GetVersionNamesByPriorityOrder(new[] { "latest" }));
        }

        [Fact]
        public async Task SitesArePersistedAcrossRestarts()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                // Declared outside the using blocks so that each later container looks up the same
                // site.
                string siteId;
                using (var container = await DeviceTests.StartAsync(root))
                {
                    var sites = container.Resolve<ISiteServices>();
                    var created = new List<string>();
                    // The handler is attached before CreateSiteAsync so that the SiteCreated event
                    // raised by that call is captured.
                    sites.SiteCreated += (s, e) => created.Add(e.SiteId);

                    siteId = (await sites.CreateSiteAsync("Plant A")).Id;
                    Assert.Equal(new[] { siteId }, created);
                    // One site was created, yet two are listed; the other is the default site
                    // checked next.
                    Assert.Equal(2, sites.GetSites().Length);
                    Assert.True(sites.GetDefaultSite().IsDefault);
                }

                using (var container = await DeviceTests.StartAsync(root))
                {
                    var sites = container.Resolve<ISiteServices>();
                    Assert.Equal("Plant A", sites.GetSite(siteId).Name);
                    Assert.Single(sites.GetSites(), s => s.IsDefault);

                    var site = sites.GetSite(siteId);
                    site.Name = "Plant B";
                    // The rename reaches the next start only through UpdateSiteAsync; the third
                    // start checks the new name.
                    await sites.UpdateSiteAsync(site);

                    var deleted = new List<string>();
                    sites.SiteDeleted += (s, e) => deleted.Add(e.SiteId);
                    // Deleting the default site's id raises no SiteDeleted event, unlike deleting
                    // a created site below.
                    await sites.DeleteSiteAsync(sites.DefaultSiteId);
                    Assert.Empty(deleted);
                }

                using (var container = await DeviceTests.StartAsync(root))
                {
                    var sites = container.Resolve<ISiteServices>();
                    Assert.Equal("Plant B", sites.GetSite(siteId).Name);

                    var deleted = new List<string>();
                    sites.SiteDeleted += (s, e) => deleted.Add(e.SiteId);
                    await sites.DeleteSiteAsync(siteId);
                    Assert.Equal(new[] { siteId }, deleted);
                }

                using (var container = await DeviceTests.StartAsync(root))
                {
                    // After deletion and a restart, GetSite returns null for the old id rather
                    // than throwing.
                    Assert.Null(container.Resolve<ISiteServices>().GetSite(siteId));
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task EventLogItemsAreStoredQueriedAndExported()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await DeviceTests.StartAsync(root))
                {
                    var eventLog = container.Resolve<IEventLogServices>();
                    var siteId = container.Resolve<ISiteServices>().DefaultSiteId;
                    // A fixed UTC time makes the filters predictable. The second item is one day
                    // later, so a MinTimestamp one hour after this time matches only that item.
                    var time = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

                    await eventLog.CreateItemAsync("reset-alarms", "ResettingAlarms", time, "by hand", new ResetAlarmsEventLogItemType.Content { Resetter = "Reset alarms" }, null, null, siteId);
                    await eventLog.CreateItemAsync("alarm-activated", "TheAlarmWasActivated", time.AddDays(1), null, new AlarmEventLogItemTypeBase.Content { Code = "A01", ElementValue = 1 }, "drive-7", null, siteId);

                    // Adding a type id restricts the results to that type. A query with nothing
                    // set returns both items, as checked below.
                    var resets = new EventLogQuery();
                    resets.TypeIds.Add("reset-alarms");
                    var item = eventLog.FindItems(resets).Single();
                    Assert.Equal("by hand", item.Comment);
                    Assert.Equal("Reset alarms", ((ResetAlarmsEventLogItemType.Content)item.Content).Resetter);

                    Assert.Single(eventLog.FindItems(new EventLogQuery { MinTimestamp = time.AddHours(1) }));
                    Assert.Equal(2, eventLog.FindItems(new EventLogQuery()).Count());

                    var csv = Path.Combine(root, "export.csv");
                    var both = new EventLogQuery();
                    // TypeIds takes a set union here, so both types pass the filter; adding the
                    // same id twice would still count once.
                    both.TypeIds.UnionWith(new[] { "reset-alarms", "alarm-activated" });
                    await eventLog.ExportItemsAsync(csv, EventLogExportFormat.CSV, both);
                    var lines = File.ReadAllLines(csv);
                    // Quotes are stripped and semicolons turned into commas before comparing. The
                    // header check therefore holds whether or not fields are quoted, and the rows
                    // below are split on semicolons.
                    Assert.Equal("Id,Timestamp,Type,Message,Device,Site,Comment", lines[0].Replace("\"", "").Replace(";", ","));
                    Assert.Contains("Reset alarms", lines.Single(l => l.Contains("by hand")));  // the type's caption
                    Assert.Contains(lines, l => l.Contains("unknown name (drive-7)"));  // the device's own id

                    var text = Path.Combine(root, "export.log");
                    // The Log format writes each comment after a "Comment:" label and ends with a
                    // count of the items exported.
                    await eventLog.ExportItemsAsync(text, EventLogExportFormat.Log, resets);
                    Assert.Contains("Comment: by hand", File.ReadAllText(text));
                    Assert.Contains("1 items exported", File.ReadAllText(text));

                    // A device id that no longer names a device is written as unknown, as in the CSV export.
                    await eventLog.ExportItemsAsync(text, EventLogExportFormat.Log, both);
                    Assert.Contains("(drive-7)", File.ReadAllText(text));
                    Assert.Contains("2 items exported", File.ReadAllText(text));

                    // An error's content: one value under each exception key, two under the metadata; a row each, every value under its key.
                    var error = Record.Exception(new Action(() => throw new InvalidOperationException("Port closed")));
                    // A null site id is accepted, so an item need not belong to a site.
                    await eventLog.CreateItemAsync("system-error", "SystemError", time.AddDays(2), "port", new SystemErrorEventLogItemType.Content { Exception = error, Metadata = new JObject { ["port"] = "COM3", ["baud"] = 9600 } }, null, null, null);
                    var errors = new EventLogQuery();
                    errors.TypeIds.Add("system-error");
                    await eventLog.ExportItemsAsync(csv, EventLogExportFormat.CSV, errors);
                    lines = File.ReadAllLines(csv);
                    // A single error item spans four lines. The column of the Metadata heading is
                    // found in the second line, and each of the next two rows holds one metadata
                    // property, written as its JSON name and value.
                    Assert.Equal(4, lines.Length);
                    var metadata = Array.IndexOf(lines[1].Split(';'), "Metadata");
                    Assert.Equal("\"port\": \"COM3\"", lines[2].Split(';')[metadata]);
                    Assert.Equal("\"baud\": 9600", lines[3].Split(';')[metadata]);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
