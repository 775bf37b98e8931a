/*
 * Extends the WPF command interface with a name, disposal and a method to signal that CanExecute
 * may have changed; code that imports both namespaces must qualify which ICommand it means.
 */
using System;
using System.Windows.Input;

namespace Jaltelio.DST.Commands
{
	public interface ICommand : System.Windows.Input.ICommand, IDisposable
	{
		#region properties

		string Name { get; }

		#endregion properties

		#region methods

		void NotifyCanExecuteChanged();

		#endregion methods
	}
}
