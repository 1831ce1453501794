using System;
using System.Windows;

namespace Print3dViewModel
{
	/// <summary>
	/// Creates views.
	/// </summary>
	public static class ViewFactory
	{
		#region Public methods

		/// <summary>
		/// Creates an instance of <see cref="DefaultView"/>.
		/// </summary>
		/// <param name="options">The options for the creation of the view.</param>
		/// <returns>A view of the specified type.</returns>
		public static IView CreateDefaultView(CreateViewOptions options)
		{
			// DefaultView is IDisposable. CleanupOnClose disposes it when the window closes.
			return new DefaultView(options);
		}

		/// <summary>
		/// Creates an instance of <see cref="ChainedView"/>.
		/// </summary>
		/// <param name="ownerView">The owner view.</param>
		/// <param name="thisWindowHandle">The handle of the new window.</param>
		/// <returns>A view of type <see cref="ChainedView"/>.</returns>
		public static IView CreateChainedView(IView ownerView, IntPtr thisWindowHandle)
		{
			// Overload for when only a native window handle is available.
			return new ChainedView(ownerView, thisWindowHandle);
		}

		/// <summary>
		/// Creates an instance of <see cref="ChainedView"/>.
		/// </summary>
		/// <param name="parentView">The owner view.</param>
		/// <param name="thisWindow">The <see cref="Window"/> for whom the view is being created.</param>
		/// <returns>A view of type <see cref="ChainedView"/>.</returns>
		public static IView CreateChainedView(IView parentView, Window thisWindow)
		{
			// Overload for a WPF Window.
			return new ChainedView(parentView, thisWindow);
		}

		#endregion
	}
}
