/*
 * Builds a connection preset from its contract, copying the identifying fields and turning the
 * loosely typed JSON content into a serial or TCP content object chosen by the bus type.
 */
using System.Timers;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Connectivity
{
	public class ConnectionPreset : IConnectionPreset, ILoggable
	{
		public Profile Profile { get; private set; }
		public string Title { get; private set; }
		public int Significance { get; private set; }
		public object Content { get; private set; }
		public string Id { get; private set; }
		public BusType Bus { get; private set; }
		public ProtocolType Protocol { get; private set; }

		public ConnectionPreset(ConnectionPresetContract contract)
		{
			Id = contract.Id;
			Title = contract.Title;
			Significance = contract.Significance;
			Bus = contract.Bus;
			Protocol = contract.Protocol;

			// Content stays null when the contract has none and also for an unsupported bus, which
			// is only logged, so callers must check it before casting.
			if (contract.Content != null)
			{
				switch (Bus)
				{
					case BusType.Serial:
						{
							// The raw content has to be a JToken here, since any other runtime
							// type makes the cast throw.
							Content = new SerialConnectionPresetContent(((JToken)contract.Content).ToObject<SerialConnectionPresetContentContract>());

							break;
						}

					case BusType.TCP:
						{
							Content = new TcpConnectionPresetContent(((JToken)contract.Content).ToObject<TcpConnectionPresetContentContract>());

							break;
						}

					default:
						{
							this.LogError($"Profile connection presents does not support bus type: {contract.Bus}.");

							break;
						}
				}
			}
		}
	}
}
