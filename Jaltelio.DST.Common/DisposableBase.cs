using System;
using System.Diagnostics;
using System.Threading;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST
{
	/// <summary>
	/// Base class for all disposable objects.
	/// </summary>
	[DebuggerStepThrough]
	public abstract class DisposableBase :
		IDisposable,
		ILoggable
	{
		#region Fields

		private int isDisposed;

		#endregion

		#region Finalizer

		/// <summary>
		/// The finalizer.
		/// </summary>
		~DisposableBase()
		{
			// Passes true so only native resources are freed; managed objects may already have
			// been finalized.
			this.Dispose( true );
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value which indicates whether this object is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return this.isDisposed == 1; }
		}

		/// <summary>
		/// When overriden in a derived class, indicates whether log disposal events when the target object is explicitly disposed.
		/// </summary>
		protected virtual bool LogDisposal
		{
			get { return false; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Disposes this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose( false );
			// The guard in Dispose(bool) already prevents a second run; this only keeps the
			// finalizer from being queued.
			GC.SuppressFinalize( this );
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Disposes the object.
		/// </summary>
		protected virtual void Dispose( bool isFinalizing )
		{
			// Only do this once per lifetime.
			if ( Interlocked.CompareExchange( ref this.isDisposed, 1, 0 ) == 1 )
				return;

			// Logging and OnDispose run only on explicit disposal. OnFreeNativeResources runs on
			// both paths.
			if ( !isFinalizing )
			{
				// Log the disposal.
				if ( this.LogDisposal )
				{
					var name = this.ToString();
					var type = this.GetType().ToString();

					var message = $"Disposing {name}";

					// Default ToString returns the full type name, so the short type name is
					// appended only when ToString is overridden.
					if ( name != type )
						message += $" ({this.GetType().Name})";

					this.LogVerbose( message );
				}

				// Perform the customized disposal.
				this.OnDispose();
			}

			// Free unmanaged resources.
			this.OnFreeNativeResources();
		}

		/// <summary>
		/// Releases managed resources.
		/// </summary>
		protected virtual void OnDispose()
		{
		}

		/// <summary>
		/// Frees native resources.
		/// </summary>
		protected virtual void OnFreeNativeResources()
		{
		}

		#endregion
	}
}
