/*
 * Connection method for the adapter kind, which can carry an existing connection in
 * PrimaryConnection.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Jaltelio.DST.Framework;

    public class AdapterConnectionMethod : ConnectionMethod
    {
        public IConnection PrimaryConnection { get; set; }

        public override ConnectionMethodType Type => ConnectionMethodType.Adapter;
    }
}
