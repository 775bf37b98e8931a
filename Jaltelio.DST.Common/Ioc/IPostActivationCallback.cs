/*
 * Callback that receives an activated instance as an untyped object.
 */
namespace Jaltelio.DST.Ioc
{
	public interface IPostActivationCallback
	{
		#region methods

		void Invoke(object instance);

		#endregion methods
	}
}
