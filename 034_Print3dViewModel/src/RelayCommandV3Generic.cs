/*
 * Generic counterpart: forwards the typed execute and optional canExecute to RelayCommand<T> with
 * keepTargetAlive false, and also holds strong references to both delegates.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace Print3dViewModel
{
	public sealed class RelayCommandV3<T> : RelayCommand<T>
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public RelayCommandV3(Action<T> execute)
			: base(execute, false)
		{
			_execute = execute;
		}

		public RelayCommandV3(Action<T> execute, Func<T, bool> canExecute)
			: base(execute, canExecute, false)
		{
			_execute = execute;
			_canExecute = canExecute;
		}
	}
}
