/*
 * Contract for a store of named values of any type; reads use the try pattern, with the value
 * returned through an out parameter.
 */
namespace Jaltelio.DST.AppData
{
	public interface IAppDataCollection
	{
		#region methods

		void SetValue<TValue>(string name, TValue value);

		bool TryGetValue<TValue>(out TValue value, string name);

		#endregion methods
	}
}
