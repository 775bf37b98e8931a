/*
 * Implements ICommand so that the sync and async forms all reduce to a single Func<object?, Task>.
 * The constructor wraps both the action and the predicate; once the command is disposed, execution
 * does nothing and CanExecute returns false. Execute checks CanExecute first. It then runs the
 * task through an async void helper that logs any exception instead of passing it to the caller.
 * The generic subclass casts the untyped parameter to TCommandParam before calling the typed
 * delegates. The static Create helpers mirror those in CommandCollection but do not track the
 * command.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Threading;

namespace Jaltelio.DST.Commands
{
	public class DelegateCommand : DisposableBase, ICommand
	{
		public string Name { get; }

		private readonly Func<object?, Task> executeAsync;
		private readonly Predicate<object?>? canExecute;

		public DelegateCommand(string name, Action<object?> execute) : this(name, execute, null)
		{ }

		/// <summary>
		/// Synchronous actions are adapted by running them inline and returning an already
		/// completed task.
		/// </summary>
		public DelegateCommand(string name, Action<object?> execute, Predicate<object?>? canExecute) : this(name,
			(param) =>
			{
				execute(param);
				return TaskHelper.Completed;
			}, canExecute)
		{ }

		public DelegateCommand(string name, Func<object?, Task> executeAsync) : this(name, executeAsync, null)
		{ }

		public DelegateCommand(string name, Func<object?, Task> executeAsync, Predicate<object?>? canExecute)
		{
			Name = name;
			// IsDisposed is read each time the command runs, not at construction, so disposing
			// later turns the command into a no-op.
			this.executeAsync = async (param) =>
			{
				if (IsDisposed) { return; }
				await executeAsync(param).Leave();
			};
			// The stored predicate is always this wrapper. A null caller predicate therefore means
			// "enabled while not disposed".
			this.canExecute = param =>
			{
				return IsDisposed ? false : canExecute == null || canExecute(param);
			};
		}

		public static DelegateCommand Create(string name, Action execute, Func<bool>? canExecute = null) =>
			Create<object>(name,
				param => execute(),
				_ => canExecute == null || canExecute());

		public static DelegateCommand<TCommandParam> Create<TCommandParam>(string name,
			Action<TCommandParam> execute, Predicate<TCommandParam>? canExecute = null)
			=> new DelegateCommand<TCommandParam>(name, execute, canExecute);
		
		public static DelegateCommand CreateAsync(string name, Func<Task> execute, Func<bool>? canExecute = null) =>
			CreateAsync<object>(name,
				async param => await execute(),
				_ => canExecute == null || canExecute());

		public static DelegateCommand<TCommandParam> CreateAsync<TCommandParam>(string name,
			Func<TCommandParam, Task> execute, Predicate<TCommandParam>? canExecute = null)
			=> new DelegateCommand<TCommandParam>(name, execute, canExecute);
		
		public bool CanExecute(object? param) => canExecute == null || canExecute(param);

		public void Execute(object? param)
		{
			if (!CanExecute(param))
			{
				// CanExecute is false after disposal too, so calling Execute on a disposed command
				// throws here rather than silently doing nothing.
				throw new InvalidOperationException("This command is not valid for execution.");
			}

			// Execute returns as soon as the task first yields. It does not wait for completion,
			// and failures are logged rather than rethrown.
			InvokeExecutionSafely(async delegate
			{
				await executeAsync(param).Leave();
			});
		}

		public void NotifyCanExecuteChanged()
		{
			if (IsDisposed) { return; }
			RaiseCanExecuteChanged();
		}

		public event EventHandler? CanExecuteChanged;

		protected override void OnDispose()
		{
			// Raised directly rather than through NotifyCanExecuteChanged, which skips raising
			// whenever IsDisposed is true.
			RaiseCanExecuteChanged();
			base.OnDispose();
		}

		private void RaiseCanExecuteChanged() => CanExecuteChanged.Raise(this);

		/// <summary>
		/// An async void method, so Execute can start the work without awaiting it. The try/catch
		/// is where exceptions from the command end up; they are logged under the DelegateCommand
		/// logger.
		/// </summary>
		private static async void InvokeExecutionSafely(Func<Task> execute)
		{
			try
			{
				await execute().Leave();
			}
			catch (Exception exception)
			{
				LogManager.Current.GetLogger(typeof(DelegateCommand)).Error(exception);
			}
		}
	}

	[DebuggerStepThrough]
	public class DelegateCommand<TCommandParam> : DelegateCommand
	{
		public DelegateCommand(string name, Action<TCommandParam?> execute) : base(name,
			param =>
			{
				// A direct cast: a parameter of another type, or null for a value-type
				// TCommandParam, throws inside the task and is logged by Execute.
				execute((TCommandParam?)param);
			})
		{ }

		public DelegateCommand(string name, Action<TCommandParam?> execute, Predicate<TCommandParam?>? canExecute) : base(name,
			param =>
			{
				execute((TCommandParam?)param);
			}, param => canExecute?.Invoke((TCommandParam?) param) ?? true)
		{ }

		public DelegateCommand(string name, Func<TCommandParam?, Task> executeAsync) : base(name,
			param =>
			{
				return executeAsync((TCommandParam?)param);
			})
		{ }

		public DelegateCommand(string name, Func<TCommandParam?, Task> executeAsync, Predicate<TCommandParam?>? canExecute) : base(name,
			param =>
			{
				return executeAsync((TCommandParam?)param);
			}, param => canExecute?.Invoke((TCommandParam?) param) ?? true)
		{ }
	}
}
