/*
 * Tests the automation HTTP interface end to end. A lazily built container enables automation
 * through a settings file that points it at a free loopback port. It initializes the automation
 * and dialog automation services and defines a "global" context. Each test awaits that one shared
 * start, defines its own contexts or resolves services from the container, and calls endpoints
 * through SendAsync. The tests then assert status codes, JSON bodies and the effect on the objects
 * behind the contexts. Because the container and server are shared, contexts and queued events
 * persist across tests for the whole run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Build;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Presentation.ViewServices.Automation;
using Jaltelio.DST.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// A single client is reused for every request in the run.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        // The program's container, automation enabled by a settings file on a free local port, started as
        // DSTApplication.OnWork starts it, with its "global" context.
        private static readonly Lazy<Task<(IContainer Container, IAutomationServices Automation, string Url)>> started =
            new Lazy<Task<(IContainer, IAutomationServices, string)>>(async () =>
            {
                // Binding port 0 lets the operating system pick a free port, which is read back
                // and then released so the automation server can listen on it.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // The URL ends with a slash, so SendAsync appends paths such as "contexts"
                // directly.
                var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                listener.Stop();

                var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dst-automation-" + Guid.NewGuid().ToString("N")));
                File.WriteAllText(Path.Combine(directory.FullName, "automation.json"), $"{{ \"Automation\": {{ \"IsEnabled\": true, \"Urls\": [ \"{url}\" ] }} }}");
                // Config is pointed at the temporary directory before the container is built and
                // the automation services are initialized.
                Config.Initialize(null, directory.FullName);

                var builder = new ContainerBuilder();
                // Only assemblies whose names match the pattern ^Jaltelio.*$ are scanned for
                // components.
                builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
                var container = builder.Build();

                var automation = container.Resolve<IAutomationServices>();
                await automation.InitializeAsync();
                // The dialog test posts to a "dialogs" context, so dialog automation is
                // initialized here, after the automation services.
                await container.Resolve<IDialogAutomationServices>().InitializeAsync();
                automation.DefineContext("global").WithProperty("version", BuildInfo.AssemblyVersion);

                return (container, automation, url);
            });

        // A string body is sent as it is (JSON text), any other body serialized.
        private static async Task<(HttpStatusCode Status, JToken Body)> SendAsync(HttpMethod method, string path, object body = null)
        {
            // The first caller's await runs the startup; every later caller awaits the same
            // completed task.
            var (_, _, url) = await started.Value;
            var request = new HttpRequestMessage(method, url + path);
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            using (var response = await client.SendAsync(request))
            {
                var text = await response.Content.ReadAsStringAsync();
                // An empty body, as with a 204 response, is returned as null instead of being
                // parsed.
                return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
            }
        }

        /// <summary>
        /// Level is exposed under the explicit name "level", and SerialNumber under
        /// "serial-number", as the description request shows. ForceReadOnly makes a PUT to
        /// SerialNumber fail with 405.
        /// </summary>
        public class Gauge
        {
            [Automated(Name = "level")]
            public int Level { get; set; }

            [Automated(ForceReadOnly = true)]
            public string SerialNumber { get; set; } = "A1";
        }

        [Fact]
        public async Task GlobalContextIsListedAndItsVersionIsReadOverHttp()
        {
            var (status, contexts) = await SendAsync(HttpMethod.Get, "contexts");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("global", contexts.ToObject<string[]>());

            var (_, version) = await SendAsync(HttpMethod.Get, "contexts/global/properties/version");
            Assert.Equal(BuildInfo.AssemblyVersion, (string)version);
        }

        [Fact]
        public async Task ReflectedPropertySetOverHttpChangesTheObjectUnlessReadOnly()
        {
            var gauge = new Gauge();
            (await started.Value).Automation.DefineContext("gauge").AsReflected(gauge);

            var (_, description) = await SendAsync(HttpMethod.Get, "contexts/gauge");
            // The context description lists the properties in declaration order.
            Assert.Equal(new[] { "level", "serial-number" }, description["properties"].Select(p => (string)p["name"]));

            var (status, _) = await SendAsync(HttpMethod.Put, "contexts/gauge/properties/level", 42);
            Assert.Equal(HttpStatusCode.NoContent, status);
            Assert.Equal(42, gauge.Level);

            (status, _) = await SendAsync(HttpMethod.Put, "contexts/gauge/properties/serial-number", "\"B2\"");
            // The read-only property rejects the write and keeps its initial value "A1".
            Assert.Equal(HttpStatusCode.MethodNotAllowed, status);
            Assert.Equal("A1", gauge.SerialNumber);
        }

        [Fact]
        public async Task CommandReturnsItsResultAndUnknownOrFailingCommandsAnError()
        {
            (await started.Value).Automation.DefineContext("calculator")
                .WithCommand<int, int>("double", x => x * 2)
                .WithCommand("fail", (Action)(() => throw new InvalidOperationException("Broken.")));

            // The body 21 is passed to the command, and its result 42 is returned as the JSON
            // body.
            var (status, result) = await SendAsync(HttpMethod.Post, "contexts/calculator/commands/double", 21);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(42, (int)result);

            (status, result) = await SendAsync(HttpMethod.Post, "contexts/calculator/commands/triple", 21);
            // An unknown command gives 404, with an error text that contains the requested name.
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Contains("triple", (string)result["error"]);

            (status, result) = await SendAsync(HttpMethod.Post, "contexts/calculator/commands/fail");
            // An exception thrown by a command gives 500, with the exception message as the error
            // text.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("Broken.", (string)result["error"]);
        }

        [Fact]
        public async Task EventsAreTakenFilteredByName()
        {
            var context = (await started.Value).Automation.DefineContext("events");
            context.EnqueueEvent("site-created", "s1");
            context.EnqueueEvent("device-created", "d1");

            // The name filter is a pattern, so ^site- matches "site-created" but not
            // "device-created".
            var (_, events) = await SendAsync(HttpMethod.Get, "contexts/events/events?name=^site-");
            Assert.Equal(new[] { "s1" }, events.Select(e => (string)e["Data"]));

            (_, events) = await SendAsync(HttpMethod.Get, "contexts/events/events");
            // Taking events removes them, so the unfiltered request returns only the event the
            // filtered request left behind.
            Assert.Equal(new[] { "device-created" }, events.Select(e => (string)e["Name"]));
        }

        [Fact]
        public async Task SiteCreatedThroughTheSiteServicesShowsAsASiteCreatedEvent()
        {
            var container = (await started.Value).Container;
            var root = DeviceTests.NewUserDataRoot();
            // The user data root is registered so that site services write into a temporary
            // directory, which is deleted in the finally block.
            container.Resolve<IEnvironmentServices>().RegisterPath("user-data-root", root);
            try
            {
                var sites = container.Resolve<ISiteServices>();
                await sites.InitializeAsync();
                var site = await sites.CreateSiteAsync("Plant automated");

                var (_, events) = await SendAsync(HttpMethod.Get, "contexts/global/events?name=^site-created$");
                // Last is used because the shared global queue may already hold earlier
                // site-created events.
                Assert.Equal(site.Id, (string)events.Last()["Data"]["Id"]);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task QueuedDialogAnswerIsTakenByTheNextMessageBox()
        {
            var dialogs = (await started.Value).Container.Resolve<IDialogAutomationServices>();

            var (status, _) = await SendAsync(HttpMethod.Post, "contexts/dialogs/commands/push-result", "Yes");
            // The unquoted text is rejected as a bad request, and nothing is queued.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.False(dialogs.TryPopResult(out _));

            (status, _) = await SendAsync(HttpMethod.Post, "contexts/dialogs/commands/push-result", "\"Yes\"");
            Assert.Equal(HttpStatusCode.OK, status);

            Assert.True(dialogs.TryPopResult(out var result));
            Assert.Equal(DialogAnswer.Yes, result.Answer);
            // Each pushed answer is popped once, after which the queue is empty again.
            Assert.False(dialogs.TryPopResult(out _));
        }
    }
}
