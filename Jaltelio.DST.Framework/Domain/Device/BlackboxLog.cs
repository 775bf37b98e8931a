/*
 * Renders an alarm and its register snapshots as text. It writes a title line for the alarm, then
 * a tab-separated row of addresses taken from the first snapshot with a dashed rule under it, then
 * one row of values per snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jaltelio.DST.Framework.Domain.Device
{
    public class BlackboxLog
    {
        public static string Header = "Extended alarm log\n";
        public AlarmLog Alarm { get; set; }
        public List<List<Reg>> Regs { get; set; }

        public override string ToString()
        {
            var blackbox = new StringBuilder();
            blackbox.AppendLine("Time = " + Alarm.ConvertedTime + ", Alarm = " + Alarm.Id + ", Description = " + Alarm.Name);
            // Registers whose address is ushort.MaxValue as text, "65535", are left out of the
            // header, the rule and every value row alike. Regs must hold at least one list, and
            // Alarm must be set.
            Regs[0].Where(r => r.Address != ushort.MaxValue.ToString()).ToList().ForEach(r => blackbox.Append(r.Address + "\t"));
            blackbox.AppendLine(string.Empty);
            // Eight dashes per shown address, so three addresses give a rule of 24 dashes.
            blackbox.Append(string.Concat(Enumerable.Repeat(new string('-', 8), Regs[0].Count(r => r.Address != ushort.MaxValue.ToString()))));
            blackbox.AppendLine(string.Empty);
            Regs.ForEach(regList =>
            {
                regList.Where(r => r.Address != ushort.MaxValue.ToString()).ToList().ForEach(r => blackbox.Append(r.Value + "\t"));
                blackbox.AppendLine("");
            });
            return blackbox.ToString();
        }

        public class Reg
        {
            public string Address { get; set; }
            public string Value { get; set; }
        }
    }
}
