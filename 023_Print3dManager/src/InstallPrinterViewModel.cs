using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Print3dViewModel;

namespace Print3dManager
{
	/// <summary>
	/// Adds the printers chosen in the add-printer window and reports the progress to the installing page.
	/// </summary>
	public abstract class InstallPrinterViewModel : ViewModelBase
	{
		#region Fields

		protected readonly IView _view;
		private InstallPrinterStep _step;
		private string _message;
		private bool _isInstalling = true;
		private bool _configureOnClose;

		#endregion

		#region Constructor

		protected InstallPrinterViewModel(IView view)
		{
			_view = view;

			Finish = new RelayCommand(() => FinishExecuted(this, EventArgs.Empty), () => !IsInstalling);
			Cancel = new RelayCommand(() => CancelExecuted(this, EventArgs.Empty), () => !IsInstalling);
			ViewModelHelper.UpdateOnPropertyChanged(Finish, this, "IsInstalling");
			ViewModelHelper.UpdateOnPropertyChanged(Cancel, this, "IsInstalling");
		}

		#endregion

		#region Properties

		public string PrinterName { get; protected set; }

		public InstallPrinterStep Step
		{
			get { return _step; }
			private set
			{
				_step = value;
				RaisePropertyChanged("Step");
			}
		}

		public string Message
		{
			get { return _message; }
			private set
			{
				_message = value;
				RaisePropertyChanged("Message");
			}
		}

		public bool IsInstalling
		{
			get { return _isInstalling; }
			private set
			{
				_isInstalling = value;
				RaisePropertyChanged("IsInstalling");
			}
		}

		/// <summary>
		/// Gets or sets whether the driver's configuration UI opens when the window closes (one printer added only).
		/// </summary>
		public bool ConfigureOnClose
		{
			get { return _configureOnClose && CanConfigureOnClose; }
			set
			{
				_configureOnClose = value;
				RaisePropertyChanged("ConfigureOnClose");
			}
		}

		public bool CanConfigureOnClose { get; protected set; }

		public IEnumerable<Guid> AddedQueueIds { get; private set; } = Enumerable.Empty<Guid>();

		#endregion

		#region Commands

		public event EventHandler FinishExecuted;
		public RelayCommand Finish { get; }

		public event EventHandler CancelExecuted;
		public RelayCommand Cancel { get; }

		#endregion

		#region Installation

		public abstract void Install();

		public abstract void InstallElevated();

		protected void SetStepAndMessage(InstallPrinterStep step, string message)
		{
			_view.RunAsync(() =>
			{
				Step = step;
				Message = message;
			});
		}

		/// <summary>
		/// Runs the installation (on the calling, non-UI thread) and keeps the ids of the queues it added.
		/// </summary>
		protected void Install(Func<Guid[]> install)
		{
			try
			{
				var queueIds = install();
				_view.RunAsync(() => AddedQueueIds = queueIds);
			}
			catch (Exception e)
			{
				_view.RunAsync(() => _view.HandleError(e));
			}
			finally
			{
				_view.RunAsync(() => IsInstalling = false);
			}
		}

		#endregion
	}
}
