/*
 * Decodes a binary alarm log of fixed-size records into text lines that are appended to an output
 * file. DecodePareoLog uses the log type to pick a record layout struct, its size and a formatter.
 * Each full record it reads is byte-swapped to little-endian when its format string starts with
 * '>', then copied into the struct by ByteArrayToStructure. UnpackFaultData, UnpackEventData or
 * UnpackTrendData then formats the struct, turning codes into names through the static lookup
 * tables. Progress and problems are written to the console.
 */
using System;
using Jaltelio.DST.Framework;
using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace Jaltelio.DST.Services.Domain.Services
{
	[Export(typeof(IAlarmLogServices), LifeStyle = ComponentLifeStyle.PerInstance)]
	public class AlarmLogServices : IAlarmLogServices
	{
		async public Task DecodePareoLog(string inputFilePath, string outputFilePath, string logType)
		{
			string format; int chunkSize; Func<string, byte[], string> unpackData;

			// An unknown log type prints a message and returns before either file is opened.
			switch (logType)
			{
				case "fault":
					{
						format = "<H6B3H";
						// Chunk sizes come from the packed structs: 14 bytes for a fault record, 9
						// for an event and 12 for a trend. Each must match the field sizes that
						// its format string lists.
						chunkSize = Marshal.SizeOf(typeof(FaultData));
						unpackData = UnpackFaultData;
						break;
					}

				case "event":
					{
						format = ">IB2H";
						chunkSize = Marshal.SizeOf(typeof(EventData));
						unpackData = UnpackEventData;
						break;
					}

				case "trend":
					{
						format = ">I4H";
						chunkSize = Marshal.SizeOf(typeof(TrendData));
						unpackData = UnpackTrendData;
						break;
					}

				default:
					{
						Console.WriteLine("Unknown log type.");
						return;
					}
			}

			using (FileStream stream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
			{
				byte[] bytes = new byte[chunkSize];
				int byteCount;
				int lineCount = 0;
				// Records are read one at a time, and any read shorter than a record is reported
				// and not decoded, so a partial record at the end is skipped.
				while ((byteCount = stream.Read(bytes, 0, chunkSize)) > 0)
				{
					if (byteCount == chunkSize)
					{
						string line = unpackData(format, format.StartsWith(">") ? ToLittleEndian(format, bytes) : bytes);
						lineCount++;

						// The output is opened in append mode for every line, so anything already
						// in outputFilePath is kept and the new lines follow it.
						using (StreamWriter writer = new StreamWriter(outputFilePath, true))
						{
							writer.WriteLine(line);
						}
					}
					else
					{
						Console.WriteLine($"Incomplete chunk read: {byteCount} bytes");
					}
				}

				Console.WriteLine($"Wrote {lineCount} lines to {outputFilePath}");
			}
		}

		private static readonly Dictionary<int, string> _faultClasses = new Dictionary<int, string>()
			{
				{ 0, "none" },
				{ 1, "class a" },
				{ 2, "class b" }
			};

		private static readonly Dictionary<int, string> _faultEvents = new Dictionary<int, string>()
			{
				{ 0, "present" },
				{ 1, "reset" },
				{ 2, "clear" }
			};

		private static readonly Dictionary<int, string> _faultIds = new Dictionary<int, string>()
			{
				{ 1, "under voltage" },
				{ 2, "over voltage" },
				{ 3, "volt phase imbalance" },
				{ 4, "current phase imbalance" },
				{ 5, "pump current overload" },
				{ 6, "c1 comms fail" },
				{ 7, "startup failure" },
				{ 8, "service interval" },
				{ 9, "voltage dataplate mismatch" },
				{ 10, "current dataplate mismatch" },
				{ 11, "pump leakage" },
				{ 12, "pump overtemp" },
				{ 13, "pump short circuit" },
				{ 14, "pt100 warning" },
				{ 15, "pt100 alarm" },
				{ 16, "under current" }
			};

		private static readonly Dictionary<int, string> _eventIds = new Dictionary<int, string>()
			{
				{ 0, "pump running" },
				{ 1, "pump stopping" },
				{ 2, "dataplate changed" }
			};

		/// <summary>
		/// Gives the index, then date and time, then the fault, event and class names. Codes
		/// missing from the tables print as unknown. The year byte is an offset from 2000, and the
		/// time fields are zero-padded to two digits.
		/// </summary>
		static private string UnpackFaultData(string format, byte[] data)
		{
			FaultData fault = ByteArrayToStructure<FaultData>(data);
			int year = 2000 + fault.yyyy;

			return string.Format("{0}, {1}/{2}/{3}, {4:D2}:{5:D2}:{6:D2}, ",
									fault.index, year, fault.mm, fault.dd, fault.HH, fault.MM, fault.SS) +
									(_faultIds.GetValueOrDefault(fault.faultId) ?? "unknown id") + ", " +
									(_faultEvents.GetValueOrDefault(fault.faultEvent) ?? "unknown event") + ", " +
									(_faultClasses.GetValueOrDefault(fault.faultClass) ?? "unknown class");
		}

		/// <summary>
		/// The timestamp counts seconds since the Unix epoch in UTC. The two data words read as new
		/// and old hashes for event 2, as a start count and hours for events 0 and 1, and as
		/// unknown data otherwise.
		/// </summary>
		static private string UnpackEventData(string format, byte[] data)
		{
			EventData eventData = ByteArrayToStructure<EventData>(data);
			var utcDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(eventData.timestamp);
			string timestamp = utcDateTime.ToString("yyyy/MM/dd, HH:mm:ss");
			string data0 = "unknown data";
			string data1 = "unknown data";
			if (eventData.eventId == 2)
			{
				data0 = string.Format("new hash {0}", eventData.data0);
				data1 = string.Format("old hash {0}", eventData.data1);
			}
			else if (eventData.eventId == 0 || eventData.eventId == 1)
			{
				data0 = string.Format("{0} starts", eventData.data0);
				data1 = string.Format("{0} h", eventData.data1);
			}

			return timestamp + ", " + (_eventIds.GetValueOrDefault(eventData.eventId) ?? "unknown id") + ", " +
								   data0 + ", " + data1;
		}

		/// <summary>
		/// Raw words are scaled to units: current and its standard deviation by 1/100, voltage by
		/// 1/10.
		/// </summary>
		static private string UnpackTrendData(string format, byte[] data)
		{
			TrendData trend = ByteArrayToStructure<TrendData>(data);
			var utcDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(trend.timestamp);
			string timestamp = utcDateTime.ToString("yyyy/MM/dd, HH:mm:ss");

			// The top bit of the temperature word picks the sensor, and the low 15 bits hold
			// hundredths of a degree. For example, 0x8A28 gives flag 1 (pt100) and 0x0A28 = 2600,
			// so 26.00 deg.
			int temperature_type_flag = trend.temperature >> 15;
			double temperature_value = (trend.temperature & 0x7FFF) / 100.0;
			string temperature_type = temperature_type_flag == 0x00 ? "internal temp" : "pt100 temp";

			double current = trend.current / 100.0;
			double currentStdDev = trend.currentSigma / 100.0;
			double voltageAvg = trend.voltageAvg / 10.0;

			return string.Format("{0}, {1}, {2:F2} deg, ", timestamp, temperature_type, temperature_value) +
									string.Format("{0:F2} A, {1:F2} A stdev, {2:F2} V", current, currentStdDev, voltageAvg);
		}

		/// <summary>
		/// Reverses the bytes of each field of a big-endian record (format codes as in Python's struct: I, H, B, with counts).
		/// </summary>
		static private byte[] ToLittleEndian(string format, byte[] data)
		{
			// Works on a copy, so the buffer reused by the read loop stays as it was read.
			byte[] result = (byte[])data.Clone();
			int offset = 0;
			int count = 0;
			foreach (char code in format.Substring(1))
			{
				if (char.IsDigit(code))
				{
					count = count * 10 + (code - '0');
					continue;
				}

				int size = code == 'I' ? 4 : code == 'H' ? 2 : 1;
				for (int i = 0; i < Math.Max(count, 1); i++, offset += size)
				{
					Array.Reverse(result, offset, size);
				}

				count = 0;
			}

			return result;
		}

		static private T ByteArrayToStructure<T>(byte[] bytes) where T : struct
		{
			// Pinning stops the garbage collector from moving the array while Marshal copies from
			// its address, and the finally frees the handle even if the copy throws.
			GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Pack = 1 removes padding, so each struct's field layout and size match the record bytes
		/// exactly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct FaultData
		{
			public ushort index;
			public byte yyyy;
			public byte mm;
			public byte dd;
			public byte HH;
			public byte MM;
			public byte SS;
			public ushort faultId;
			public ushort faultEvent;
			public ushort faultClass;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct EventData
		{
			public uint timestamp;
			public byte eventId;
			public ushort data0;
			public ushort data1;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct TrendData
		{
			public uint timestamp;
			public ushort temperature;
			public ushort current;
			public ushort currentSigma;
			public ushort voltageAvg;
		}
	}
}
