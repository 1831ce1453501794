using System;
using System.Threading.Tasks;
using System.Windows;
using Zendeno.ControlLibrary;

namespace Print3dViewModel
{
	/// <summary>
	/// The view of a window opened from another view: it talks to the owner's server with the owner's telemetry,
	/// runs its own tasks and reports errors on its window, else through the owner view.
	/// </summary>
	sealed class ChainedView : IView, IDisposable
	{
		private readonly DefaultView _view;

		public ChainedView(IView ownerView, IntPtr thisWindowHandle)
			: this(ownerView, null, thisWindowHandle)
		{
		}

		public ChainedView(IView parentView, Window thisWindow)
			: this(parentView, thisWindow, InterProcessWindowModality.GetWindowHandle(thisWindow))
		{
		}

		private ChainedView(IView ownerView, Window window, IntPtr windowHandle)
		{
			_view = new DefaultView(new CreateViewOptions
			{
				Window = window,
				WindowHandle = windowHandle,
				FallbackErrorHandler = ownerView.HandleError,
				ServerHost = ownerView.ServerHost,
				ServerPort = ownerView.ServerPort,
				Telemetry = ownerView.Telemetry
			});
		}

		public void Dispose()
		{
			_view.Dispose();
		}

		#region Implementing the IView interface

		public bool CheckAccess() => ((IView)_view).CheckAccess();

		public Task CloseAsync() => ((IView)_view).CloseAsync();

		public IntPtr WindowHandle => ((IView)_view).WindowHandle;

		public string ServerHost => ((IView)_view).ServerHost;

		public int ServerPort => ((IView)_view).ServerPort;

		public Zendeno.Telemetry.ITelemetryService Telemetry => _view.Telemetry;

		public IViewTaskScheduler TaskScheduler => ((IView)_view).TaskScheduler;

		public bool HandleError(Exception e) => ((IView)_view).HandleError(e);

		public void RunAsync(Action action) => ((IView)_view).RunAsync(action);

		#endregion
	}
}
