/*
 * Records, queries and exports event log items. Item types arrive through the Initialize hook and
 * are indexed by id. CreateItemAsync checks the type, fills a new factory-made item and writes its
 * contract to storage, while FindItems turns stored contracts back into items. ExportItemsAsync
 * runs a query through FindItems and writes the result to a file as CSV or as a readable log,
 * looking up site and device names for each item.
 */
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Framework;
using Jaltelio.DST.IO;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Json;
using Jaltelio.DST.Csv;

namespace Jaltelio.DST.Services.Domain.Services
{
	[Export(typeof(IEventLogServices), LifeStyle = ComponentLifeStyle.PerInstance)]
	public class EventLogServices : IEventLogServices, ILoggable
	{
		[Export]
		private class EventLogItemFactory : CompositionFactory<EventLogItem>
		{
			public EventLogItemFactory() : base(null)
			{
			}
		}

		[Initialize]
		private void Initialize(IEventLogItemType[] itemTypes)
		{
			// ToDictionary throws if two item types share an id, so ids must be unique, and this
			// must run before the type lookups below.
			_itemTypesById = itemTypes.ToDictionary(t => t.Id);
		}

		private Dictionary<string, IEventLogItemType> _itemTypesById;

		[Import]
		private readonly IStorageServices _storageServices;
		[Import]
		private readonly ISiteServices _siteServices;
		[Import]
		private readonly IDeviceServices _deviceServices;
		[Import]
		private readonly EventLogItemFactory _eventLogItemFactory;

		public IEventLogItemType[] GetItemTypes()
		{
			return _itemTypesById.Values.ToArray();
		}

		public IEventLogItemType GetItemType(string itemTypeId)
		{
			// Returns null for an unknown id, which CreateItemAsync treats as an error.
			return _itemTypesById.GetValueOrDefault(itemTypeId);
		}

		public async Task CreateItemAsync(string typeId, string captionStringId, DateTime timestamp, string comment, EventLogItem.IContent content, string deviceId, string sessionId, string siteId)
		{
			this.LogDebug($"Event log item: {GetItemType(typeId)}, {captionStringId}, {comment}, {content}, {deviceId}, {sessionId}, {siteId}");

			IEventLogItemType type = GetItemType(typeId);
			// An unknown type is logged and nothing is stored, and the caller gets no exception.
			if (type == null)
			{
				this.LogError($"Unknown event log item type: \"{typeId}\".");
				return;
			}

			EventLogItem item = _eventLogItemFactory.Create();
			item.Create(type, captionStringId, timestamp, comment, content, deviceId, sessionId, siteId);
			await _storageServices.WriteEventLogItemContractAsync(item.ToContract());
		}

		public IEnumerable<EventLogItem> FindItems(EventLogQuery query)
		{
			// The projection is lazy, so storage is queried and items are loaded only as the
			// result is enumerated. A contract whose Load throws becomes null and is filtered out,
			// so unreadable records are dropped from the result without notice.
			return _storageServices.FindEventLogItemContract(query).Select(c =>
			{
				try
				{
					EventLogItem item = _eventLogItemFactory.Create();

					item.Load(c);

					return item;
				}
				catch
				{
					return null;
				}
			}).WhereNotNull();
		}

		public async Task ExportItemsAsync(string filePath, EventLogExportFormat format, EventLogQuery query)
		{
			this.LogInfo($"Writing log items to: \"{filePath}\".");

			Stopwatch stopwatch = Stopwatch.StartNew();

			// Any failure, from opening the file to the last write, is logged here and not
			// rethrown.
			try
			{
				// Get a reference to the file.
				FileInfo logFile = FileHelper.Get(filePath);

				// Find the items (an export holds the chosen types only: none chosen, none exported).
				IEnumerable<EventLogItem> items = query.TypeIds.Count == 0 ? Enumerable.Empty<EventLogItem>() : FindItems(query);

				// OpenWrite does not truncate an existing file, so the length is reset below;
				// otherwise a shorter export would leave the old file's tail behind.
				using (FileStream stream = logFile.OpenWrite())
				{
					// Empty contents.
					stream.SetLength(0);

					if (format == EventLogExportFormat.CSV)
					{
						await WriteItemsUsingCsvFormatAsync(items, query, stream, stopwatch);
					}
					else
					{
						await WriteItemsUsingLogFormatAsync(items, query, stream, stopwatch);
					}

					// Each format writer flushes its own buffer into the stream, and this flush
					// pushes the stream's data to the file before the stream is disposed.
					await stream.FlushAsync();

					return;
				}
			}
			catch (Exception exception)
			{
				this.LogError($"Failed to write log items to \"{filePath}\". Reason: {exception.Message}");
			}
		}

		async private Task WriteItemsUsingCsvFormatAsync(IEnumerable<EventLogItem> items, EventLogQuery query, FileStream stream, Stopwatch stopwatch)
		{
			// itemId numbers the exported items from 1 and is repeated at the start of each
			// content row, which ties those rows back to their item.
			int itemId = 0;

			// Create a CSV builder.
			CsvBuilder builder = new CsvBuilder();

			// Add the title row.
			builder.AddLine("Id", "Timestamp", "Type", "Message", "Device", "Site", "Comment");

			// Add the items.
			foreach (EventLogItem item in items)
			{
				// Add a row to represent the item.
				builder.Add(++itemId, item.Timestamp, item.Type.Caption, item.Caption);

				// Each item row has seven cells in the title order. Site and device stay empty
				// when the item has no id for them, and a lookup that returns null prints as
				// unknown name.
				string siteString = "";
				string deviceString = "";

				if (item.SiteId != null)
				{
					// Get the site.
					ISite site = _siteServices.GetSite(item.SiteId);

					siteString = $"{site?.Name ?? "unknown name"} ({item.SiteId})";
				}

				if (item.DeviceId != null)
				{
					// Get the device.
					IDevice device = await _deviceServices.GetDeviceAsync(item.SiteId, item.DeviceId);

					deviceString = $"{device?.Name ?? "unknown name"} ({item.DeviceId})";
				}

				builder.Add(deviceString, siteString, item.Comment ?? "");

				// Add a row for the content.
				Dictionary<string, Queue<object>> content = item.Content?.ToDictionary();

				// Content is laid out as columns to the right of the item row. Its keys become
				// headers on that row, and each later row starts with the item id, pads with
				// blanks and takes one value from each queue. The count is one less than the cells
				// on the line because the id fills the first column, so with seven item cells, six
				// blanks follow the id and values sit under their headers. Queues that run out
				// early give blank cells, and rows stop once every queue is empty.
				if (content != null)
				{
					// Get the number of preceding cells.
					int precedingCellCount = builder.CellCountOnCurrentLine - 1;

					// Write a row of headers.
					builder.Add(content.Keys.Cast<object>().ToArray());

					// Add rows until queues are exhausted, each on a line of its own.
					while (content.Any(p => p.Value.Any()))
					{
						builder.NewLine();
						builder.Add(itemId);

						// Append blanks for the preceding cells.
						for (int i = 0; i < precedingCellCount; i++)
						{
							builder.Add("");
						}

						// Write contents.
						foreach (Queue<object> queue in content.Values)
						{
							if (queue.Any())
							{
								object value = queue.Dequeue();

								builder.Add(value);
							}
							else
							{
								builder.Add("");
							}
						}
					}
				}

				// Terminate the line.
				builder.AddLine();
			}

			// Build the CSV string.
			string text = builder.Build();

			// Write out the CSV string.
			StreamWriter curWriter = new StreamWriter(stream);

			// The writer is flushed but not disposed, because disposing a StreamWriter closes the
			// underlying stream, which ExportItemsAsync still flushes and disposes.
			curWriter.Write(text);
			await curWriter.FlushAsync();
		}

		async private Task WriteItemsUsingLogFormatAsync(IEnumerable<EventLogItem> items, EventLogQuery query, FileStream stream, Stopwatch stopwatch)
		{
			StreamWriter writer = new StreamWriter(stream);

			// The header gives the export time and whichever query bounds are set, followed by a
			// separator. Each item then follows as a block that ends with the same separator.
			await writer.WriteLineAsync($"Export @ {DateTime.Now}");

			if (query.MinTimestamp.HasValue)
			{
				writer.WriteLine($"Minimum Time: {query.MinTimestamp}");
			}

			if (query.MaxTimestamp.HasValue)
			{
				writer.WriteLine($"Maximum Time: {query.MaxTimestamp}");
			}

			writer.WriteLine();
			writer.WriteLine("--------------------------------------------------");
			writer.WriteLine();

			int count = 0;

			// Write each item.
			foreach (EventLogItem item in items)
			{
				writer.WriteLine(item.Type.Caption ?? "");

				writer.WriteLine(item.Caption ?? "");

				writer.WriteLine($"Timestamp: {item.Timestamp}");

				if (item.SiteId != null)
				{
					// Get the site.
					ISite site = _siteServices.GetSite(item.SiteId);

					writer.WriteLine($"Site: \"{site?.Name ?? "unknown name"}\" ({item.SiteId})");
				}

				if (item.DeviceId != null)
				{
					// Get the device.
					IDevice device = await _deviceServices.GetDeviceAsync(item.SiteId, item.DeviceId);

					writer.WriteLine("Device: " + (device?.GetLogString() ?? "\"unknown name\"") + $" ({item.DeviceId})\"");
				}

				if (item.Comment != null)
				{
					writer.WriteLine($"Comment: {item.Comment}");
				}

				if (item.Content != null)
				{
					writer.WriteLine("Content: " + item.Content.ToJson(true));
				}

				writer.WriteLine();
				writer.WriteLine("--------------------------------------------------");
				writer.WriteLine();

				count++;
			}

			// The stopwatch was started in ExportItemsAsync before the query ran, so this time
			// covers finding the items as well as writing them.
			long time = stopwatch.ElapsedMilliseconds;

			writer.WriteLine($"{count} items exported in: {time} ms.");

			this.LogInfo($"{count} items written in: {time} ms.");

			// Flushed but not disposed for the same reason as the CSV writer, which leaves the
			// stream open for ExportItemsAsync.
			await writer.FlushAsync();
		}
	}
}
