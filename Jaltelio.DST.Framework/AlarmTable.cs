/*
 * Builds a named lookup of alarm codes from a contract. Each code contract becomes an AlarmCode
 * created by the nested factory and set up, and the codes are then indexed by their numeric value
 * for GetCode.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Framework
{
    [Export(ComponentLifeStyle.Transient)]
    public class AlarmTable
    {
        /// <summary>
        /// Filled by Setup and null before it runs, so GetCode needs Setup first.
        /// </summary>
        private Dictionary<int, AlarmCode> codesByValue;

        [Import(true)]
        private readonly AlarmCodeFactory alarmCodeFactory;

        public void Setup(AlarmTableContract contract)
        {
            Name = contract.Name;
            // A missing code list gives an empty table; two codes with the same Value make
            // ToDictionary throw, so values must be unique within a table.
            codesByValue = contract.Codes.OrEmpty()
                .Select(c =>
                {
                    var alarmCode = alarmCodeFactory.Create();
                    alarmCode.Setup(c);
                    return alarmCode;
                })
                .ToDictionary(c => c.Value);
        }

        public string Name { get; private set; }

        public AlarmCode GetCode(int value)
        {
            // An unknown value returns null instead of throwing.
            return this.codesByValue.GetValueOrDefault(value);
        }

        #region Factory

        [Export]
        private class AlarmCodeFactory : CompositionFactory<AlarmCode>
        {
        }

        #endregion
    }
}
