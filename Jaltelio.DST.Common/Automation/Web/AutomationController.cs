/*
 * Web API over the automation contexts held by WebAppConfiguration.AutomationServices. Clients
 * list the contexts, describe one by its properties and commands, read or write a property, run a
 * command, and drain its queued events. Property and command calls go through Run, which looks up
 * the context, checks the JSON body and finds the item. Run turns an unknown context or item into
 * 404, an invalid body into 400 and a thrown exception into 500. Every error reply is a JSON
 * object with a single error field.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Automation.Web
{
	[RoutePrefix("contexts")]
	public class AutomationController : ApiController, ILoggable
	{
		[HttpGet, Route("")]
		public string[] GetContexts()
		{
			return WebAppConfiguration.AutomationServices.GetContextPaths();
		}

		[HttpGet, Route("{path}")]
		public IHttpActionResult GetContext(string path)
		{
			var context = WebAppConfiguration.AutomationServices.GetContext(path);

			if (context == null)
				return Error(HttpStatusCode.NotFound, $"Unknown context \"{path}\".");

			// Properties are described only by name and access; their values are read through
			// GetProperty.
			return Ok(new
			{
				path = context.Path,
				properties = context.PropertyNames.Select(n => context.GetProperty(n)).Select(p => new { name = p.Name, canGet = p.CanGet, canSet = p.CanSet }),
				commands = context.CommandNames
			});
		}

		[HttpGet, Route("{path}/properties/{name}")]
		public Task<IHttpActionResult> GetProperty(string path, string name)
		{
			// A property that cannot be read answers 405 instead of being read.
			return Run(path, c => c.GetProperty(name), "property", name, async p => p.CanGet
				? Ok(await p.Get())
				: Error(HttpStatusCode.MethodNotAllowed, $"Property \"{name}\" cannot be read."));
		}

		[HttpPut, HttpPost, Route("{path}/properties/{name}")]
		public Task<IHttpActionResult> SetProperty(string path, string name, [FromBody] JToken value)
		{
			return Run(path, c => c.GetProperty(name), "property", name, async p =>
			{
				if (!p.CanSet)
					return Error(HttpStatusCode.MethodNotAllowed, $"Property \"{name}\" cannot be set.");

				// A missing body arrives as null and is passed on as a JSON null token, so the
				// setter always receives a token.
				await p.Set(value ?? JValue.CreateNull());
				// 204: the value was set, and there is no body to return.
				return StatusCode(HttpStatusCode.NoContent);
			});
		}

		[HttpPost, Route("{path}/commands/{name}")]
		public Task<IHttpActionResult> ExecuteCommand(string path, string name, [FromBody] JToken input)
		{
			// Whatever the command returns becomes the 200 body; a missing body is passed to it as
			// null.
			return Run(path, c => c.GetCommand(name), "command", name, async command => Ok(await command.ExecuteAsync(input)));
		}

		[HttpGet, Route("{path}/events")]
		public IHttpActionResult GetEvents(string path, string name = null)
		{
			var context = WebAppConfiguration.AutomationServices.GetContext(path);

			if (context == null)
				return Error(HttpStatusCode.NotFound, $"Unknown context \"{path}\".");

			var events = new List<AutomationEvent>();

			// Keeps calling TryDequeueEvent with the optional name until it reports false, adding
			// each event it returns to the reply.
			while (context.TryDequeueEvent(out var @event, name))
				events.Add(@event);

			return Ok(events);
		}

		private async Task<IHttpActionResult> Run<T>(string path, Func<AutomationContext, T> find, string kind, string name, Func<T, Task<IHttpActionResult>> action)
			where T : class
		{
			var context = WebAppConfiguration.AutomationServices.GetContext(path);

			if (context == null)
				return Error(HttpStatusCode.NotFound, $"Unknown context \"{path}\".");

			// Checked only after the context lookup, so an unknown context still answers 404 even
			// when the body is invalid too.
			if (!ModelState.IsValid)
				return Error(HttpStatusCode.BadRequest, "The body is not valid JSON.");

			var item = find(context);

			if (item == null)
				return Error(HttpStatusCode.NotFound, $"Unknown {kind} \"{name}\" in context \"{path}\".");

			try
			{
				return await action(item);
			}
			catch (Exception exception)
			{
				// Unwraps a TargetInvocationException, so the reply carries the message of the
				// inner exception.
				var ex = (exception as TargetInvocationException)?.InnerException ?? exception;
				this.LogError($"Automation {kind} \"{name}\" of context \"{path}\" failed. Reason: {ex.Message}");
				return Error(HttpStatusCode.InternalServerError, ex.Message);
			}
		}

		private IHttpActionResult Error(HttpStatusCode status, string message)
		{
			// Content serialises the anonymous object, so the body is an object with one error
			// field, sent with the given status.
			return Content(status, new { error = message });
		}
	}
}
