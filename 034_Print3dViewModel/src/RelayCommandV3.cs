/*
 * Subclasses MVVM Light's RelayCommand. It forwards execute and the optional canExecute to the
 * base, and also holds both delegates in its own fields.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace Print3dViewModel
{
	public sealed class RelayCommandV3 : RelayCommand
	{
		public RelayCommandV3(Action execute) : base( execute )
		{
			_execute = execute;
		}

		public RelayCommandV3(Action execute, Func<bool> canExecute) : base( execute, canExecute )
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		private readonly Action _execute;
		private readonly Func<bool> _canExecute;
	}
}
