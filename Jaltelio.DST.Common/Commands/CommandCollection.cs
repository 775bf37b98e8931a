/*
 * Creates and owns a set of DelegateCommand instances. Every Create method builds a command, adds
 * it to the list and returns it. Because of that list, NotifyAll can refresh the CanExecute state
 * of all commands together, and disposing the collection disposes each one. The parameterless
 * overloads forward to the generic ones with object as the parameter type and ignore the
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Jaltelio.DST.Commands
{
	[DebuggerStepThrough]
	public class CommandCollection : DisposableBase, IEnumerable<ICommand>
	{
		readonly List<ICommand> commands = new List<ICommand>();

		/// <summary>
		/// A null canExecute becomes a predicate that always returns true.
		/// </summary>
		public DelegateCommand CreateCommand(string name, Action execute, Func<bool>? canExecute = null) =>
			CreateCommand<object>(name, 
				param => execute(), 
				_ => canExecute == null || canExecute());

		public DelegateCommand<TCommandParam> CreateCommand<TCommandParam>(string name, 
			Action<TCommandParam> execute, Predicate<TCommandParam>? canExecute = null)
		{
			// The null-forgiving operator lets a null predicate through; the predicate-taking
			// DelegateCommand<T> constructor then treats null as true.
			var command = new DelegateCommand<TCommandParam>(name, execute, canExecute!);
			commands.Add(command);
			return command;
		}

		public DelegateCommand CreateAsyncCommand(string name, Func<Task> execute, Func<bool>? canExecute = null) =>
			CreateAsyncCommand<object>(name,
				async param => await execute().Leave(),
				_ => canExecute == null || canExecute());

		public DelegateCommand<TCommandParam> CreateAsyncCommand<TCommandParam>(string name,
			Func<TCommandParam, Task> execute, Predicate<TCommandParam>? canExecute = null)
		{
			var command = new DelegateCommand<TCommandParam>(name, execute, canExecute!);
			commands.Add(command);
			return command;
		}

		public void NotifyAll()
		{
			// Commands stay in the list after disposal, so NotifyAll still reaches them, and each
			// one returns early once it is disposed.
			foreach (var command in commands)
			{
				command.NotifyCanExecuteChanged();
			}
		}

		protected override void OnDispose()
		{
			// Each command is disposed in creation order before the base disposal runs; the list
			// itself is not cleared.
			foreach (var command in commands)
			{
				command.Dispose();
			}
			base.OnDispose();
		}

		public IEnumerator<ICommand> GetEnumerator() => commands.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
