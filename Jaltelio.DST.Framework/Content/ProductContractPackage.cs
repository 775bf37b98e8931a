/*
 * Bundles the contracts read for one product with the directory they belong to: meta, definition,
 * complement, alarms and any number of layouts, all settable.
 */
using Jaltelio.DST.Framework.Contracts;
using System.IO;

namespace Jaltelio.DST.Framework.Content
{
    public class ProductContractPackage
    {
        public DirectoryInfo ProductDirectory { get; set; }

        public ProductMetaContract ProductMetaContract { get; set; }
        public ProductContract ProductDefinitionContract { get; set; }
        public ProductContract ProductComplementContract { get; set; }
        public ProductLayoutContract[] ProductLayoutContracts { get; set; }
        public ProductAlarmsContract ProductAlarmsContract { get; set; }
    }
}
