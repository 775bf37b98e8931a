/*
 * Adapts void and Task-returning operations to the dispatcher's generic InvokeAsync by wrapping
 * them in a delegate that returns null, so callers get a plain Task.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Presentation.ViewServices;

public static class IDispatcherServicesExtensions
{
	public static Task InvokeAsync( this IDispatcherServices self, System.Action operation )
	{
		return self.InvokeAsync< object >( () =>
		{
			operation();

			return null;
		} );
	}

	public static Task InvokeAsync( this IDispatcherServices self, System.Func< Task > operation )
	{
		return self.InvokeAsync< object >( async () =>
		{
			await operation().Leave();

			return null;
		} );
	}
}
