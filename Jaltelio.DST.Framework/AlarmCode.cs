/*
 * Holds one alarm code's value, code text, ignore flag and title string id, all copied in by Setup
 * from a contract. The title shown to users is looked up through the injected language services on
 * every read.
 */
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Framework
{
    [Export(ComponentLifeStyle.Transient)]
    public class AlarmCode
    {
        private string _titleStringId;

        [Import(true)]
        private readonly ILanguageServices languageServices;

        /// <summary>
        /// Setup must run before the other members are read; until then they hold defaults and the
        /// title id is null.
        /// </summary>
        public void Setup(AlarmCodeContract contract)
        {
            Value = contract.Value;
            Code = contract.Code;
            this._titleStringId = contract.Title;
            Ignore = contract.Ignore;
        }

        public int Value { get; private set; }

        public string Code { get; private set; }

        public string Title => this.languageServices.GetString(this._titleStringId);

        public bool Ignore { get; private set; }

        public string GetStringId()
        {
            return this._titleStringId;
        }
    }
}
