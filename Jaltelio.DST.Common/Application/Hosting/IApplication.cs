/*
 * Contract for the hosted application. It is initialized with its host and uninitialized at the
 * end, and it handles exceptions. It also exposes an Autofac container and a cancellation token,
 * and it creates the main window, typed only as object.
 */
using System;
using System.Threading;

namespace Jaltelio.DST.Application.Hosting
{
	public interface IApplication
	{
		#region Properties

		Autofac.IContainer Container { get; }

		#endregion Properties

		#region Methods

		bool Initialize(IApplicationHost host);

		void Uninitialize();

		void HandleException(Exception exception);

		object CreateMainWindow();

		#endregion Methods

		#region Properties

		CancellationToken CancellationToken { get; }

		#endregion Properties
	}
}
