// Stand-in for Prism's Prism.Commands.DelegateCommand and DelegateCommand<T> (Prism is not served here):
// an ICommand that calls the given delegates, with only the members this program uses.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
	public class DelegateCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public DelegateCommand(Action execute) : this(execute, () => true)
		{
		}

		public DelegateCommand(Action execute, Func<bool> canExecute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
		}

		public event EventHandler CanExecuteChanged;

		public void Execute() => _execute();

		public bool CanExecute() => _canExecute();

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		void ICommand.Execute(object parameter) => Execute();

		bool ICommand.CanExecute(object parameter) => CanExecute();
	}

	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public DelegateCommand(Action<T> execute) : this(execute, _ => true)
		{
		}

		public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
		}

		public event EventHandler CanExecuteChanged;

		public void Execute(T parameter) => _execute(parameter);

		public bool CanExecute(T parameter) => _canExecute(parameter);

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		void ICommand.Execute(object parameter) => Execute((T)parameter);

		bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);
	}
}
