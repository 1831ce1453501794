/*
 * Holds the glue that keeps view models in step with one another. Event subscriptions raise
 * property notifications, re-evaluate command CanExecute or run actions when another object's
 * property or collection changes. Reflection-based helpers announce every public property at once.
 * The command factories and Execute pass failures to TryHandleError, which accepts
 * cancellation-only exceptions and otherwise lets an IView owner decide. The file also provides a
 * permanently disabled command and thread assertions against DispatcherHelper.UIDispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Nordeno.CodeMaintenance;
using Nordeno.Threading;

namespace Print3dViewModel
{
	// Small helper methods to be used in shortening the MVC ViewModel code.
	public static class ViewModelHelper
	{
		/// <summary>
		/// Used when some other properties have to raised when given property value has changed. Bound to View property changed events.
		/// </summary>
		public static void UpdateOnPropertyChanged( ObservableObject targetViewModel,
		                                            string targetPropertyName,
		                                            INotifyPropertyChanged sourceViewModel,
		                                            string sourcePropertyName )
		{
			// The handler is never detached, so the source holds a reference to the target for as
			// long as the source lives.
			sourceViewModel.PropertyChanged += ( sender, e ) =>
			{
				if ( e.PropertyName == sourcePropertyName )
					targetViewModel.RaisePropertyChanged( targetPropertyName );
			};
		}

		public static void UpdateOnPropertyChanged( this RelayCommand command,
		                                            INotifyPropertyChanged viewModel,
		                                            string propertyName )
		{
			viewModel.PropertyChanged += ( sender, e ) =>
			{
				if ( e.PropertyName == propertyName )
					command.RaiseCanExecuteChanged();
			};
		}

		public static void UpdateOnCollectionChanged( this RelayCommand command, INotifyCollectionChanged viewModel )
		{
			viewModel.CollectionChanged += ( c, d ) => command.RaiseCanExecuteChanged();
		}

		public static void ExecuteOnPropertyChanged( INotifyPropertyChanged viewModel,
		                                             string propertyName,
		                                             Action action )
		{
			ExecuteOnPropertyChanged( action, viewModel, propertyName );
		}

		public static void ExecuteOnPropertyChanged( Action action, INotifyPropertyChanged viewModel, string propertyName )
		{
			viewModel.PropertyChanged += ( sender, e ) =>
			{
				if ( e.PropertyName == propertyName )
					action();
			};
		}

		public static void ExecuteOnItemPropertyChanged<T>(
			Action<T> action, INotifyCollectionChanged viewModel, string propertyName )
			where T : class, INotifyPropertyChanged
		{
			// A single delegate instance is shared so the same handler can later be removed with
			// -=. The sender is cast to T, so a raising item that is not a T makes the cast throw.
			PropertyChangedEventHandler handler = ( sender, e ) =>
			{
				if ( e.PropertyName == propertyName )
					action( (T)sender );
			};

			// Tracks the items currently hooked, because a Reset notification carries no OldItems
			// and they could not be detached otherwise.
			var subscribed = new List<INotifyPropertyChanged>();
			viewModel.CollectionChanged += ( sender, e ) =>
			{
				// On Reset, the sender is enumerated as the collection's current contents;
				// ObservableCollection passes itself as the sender.
				if ( e.Action == NotifyCollectionChangedAction.Reset )
				{
					foreach ( var item in subscribed )
						item.PropertyChanged -= handler;
					subscribed.Clear();
					var currentItems = sender as IEnumerable;
					if ( currentItems != null )
						foreach ( INotifyPropertyChanged item in currentItems )
						{
							item.PropertyChanged += handler;
							subscribed.Add( item );
						}
				}
				// Old items are detached before new ones are attached. For a Replace or Move, each
				// remaining item therefore ends up subscribed exactly once.
				if ( e.OldItems != null )
					foreach ( INotifyPropertyChanged item in e.OldItems )
					{
						item.PropertyChanged -= handler;
						subscribed.Remove( item );
					}
				if ( e.NewItems != null )
					foreach ( INotifyPropertyChanged item in e.NewItems )
					{
						item.PropertyChanged += handler;
						subscribed.Add( item );
					}
			};
		}

		public static void ResetObservableCollection<T>( this System.Collections.ObjectModel.ObservableCollection<T> collection,
		                                                 IEnumerable<T> newItems )
		{
			// Overwrites in place and then trims. For example, existing [a,b,c] with new items
			// [x,y] sets [0]=x and [1]=y, leaves i at 2 and removes index 2, giving [x,y].
			var i = 0;
			foreach ( var item in newItems )
			{
				if ( i < collection.Count )
					collection[i] = item;
				else
					collection.Add( item );
				i++;
			}
			// Empty input leaves i at 0, so one Clear, with a single Reset notification, replaces
			// per-item removals.
			if ( i == 0 )
			{
				collection.Clear();
				return;
			}
			// Removing at index i again and again drops the tail, because later items shift down
			// each time.
			while ( i < collection.Count )
				collection.RemoveAt( i );
		}

		public static void RaiseCanExecuteChanged( object viewModel )
		{
			// Only public properties are inspected. Any property whose type is RelayCommand or a
			// subclass has CanExecute re-evaluated; null values are skipped.
			foreach ( var viewModelProperty in viewModel.GetType().GetProperties() )
				if ( typeof (RelayCommand).IsAssignableFrom( viewModelProperty.PropertyType ) )
				{
					var command = (RelayCommand)viewModelProperty.GetValue( viewModel, null );
					if ( command != null )
						command.RaiseCanExecuteChanged();
				}
		}

		public static void RaisePropertiesChanged( object viewModel, PropertyChangedEventHandler handler )
		{
			if ( viewModel == null )
				throw new ArgumentNullException( "viewModel" );

			// A null handler means nobody is listening, so nothing is raised.
			if ( handler == null )
				return;

			// Command-typed properties get CanExecute refreshed. Every other public property is
			// announced by name through the handler.
			foreach ( var viewModelProperty in viewModel.GetType().GetProperties() )
				if ( typeof (RelayCommand).IsAssignableFrom( viewModelProperty.PropertyType ) )
				{
					var command = (RelayCommand)viewModelProperty.GetValue( viewModel, null );
					if ( command != null )
						command.RaiseCanExecuteChanged();
				}
				else
					handler( viewModel, new PropertyChangedEventArgs( viewModelProperty.Name ) );
		}

		private static bool TryHandleError( Exception error, object owner )
		{
			// Cancellation-only exceptions count as handled without asking the view. Otherwise an
			// IView owner decides, and any other owner leaves the error unhandled, so the caller's
			// exception filter lets it propagate.
			var handled = TaskHelper.SolelyOperationCanceledException( error );
			if ( !handled )
			{
				var view = owner as IView;
				if ( view != null )
					handled = view.HandleError( error );
			}
			return handled;
		}

		public static RelayCommand CreateCommand( object owner, Action execute )
		{
			return CreateCommand( owner, execute, null );
		}

		private static Func<bool> WrapCanExecute( Func<bool> canExecute )
		{
			// Null stays null, so the RelayCommand treats the command as always executable.
			if ( canExecute == null )
				return null;
			return () =>
			{
				try
				{
					return canExecute();
				}
				catch ( Exception e )
				{
                    System.Diagnostics.Trace.TraceWarning( e.ToString() );
					// There is no sense to ignore this exception under the covers because RelayCommand does not handle
					// CanExecute (we get crash in native code in this case).
					return false;
				}
			};
		}

		public static RelayCommand CreateCommand( this object owner, Action execute, Func<bool> canExecute )
		{
			// TryHandleError runs inside the exception filter, before unwinding. Exceptions it
			// rejects propagate out of the command's execute.
			return new RelayCommandV3( () =>
			{
				try
				{
					execute();
				}
				catch ( Exception e ) when ( TryHandleError( e, owner ) )
				{
				}
			}, WrapCanExecute( canExecute ) );
		}

		public static RelayCommand CreateCommand( object owner, Func<Task> execute )
		{
			return CreateCommand( owner, execute, null );
		}

		public static RelayCommand CreateCommand( object owner, Func<Task> execute, Func<bool> canExecute )
		{
			// Awaits execute, so an exception from a faulted task passes through the same filter
			// as a synchronous one.
			return new RelayCommandV3( async () =>
			{
				try
				{
					await execute();
				}
				catch ( Exception e ) when ( TryHandleError( e, owner ) )
				{
				}
			}, WrapCanExecute( canExecute ) );
		}

		public static ExecutionStatus ExecuteCancelableAction( Action action )
		{
			// The default handler returns false, so any exception other than a cancellation is
			// rethrown.
			return ExecuteCancelableAction( action, c => false );
		}

		public static ExecutionStatus ExecuteCancelableAction( Action action, Func<Exception, bool> errorHandler )
		{
			try
			{
				action();
				return ExecutionStatus.Succeeded;
			}
			catch ( Exception e )
			{
				// Cancellation returns Canceled and never reaches errorHandler.
				if ( TaskHelper.SolelyOperationCanceledException( e ) )
					return ExecutionStatus.Canceled;

				if ( errorHandler( e ) )
					return ExecutionStatus.Failed;

				// Reached when errorHandler returns false; a bare throw keeps the original stack
				// trace.
				throw;
			}
		}

		public static void Execute( this IView view, Action action )
		{
			try
			{
				// Runs synchronously; only exceptions that TryHandleError accepts for this view
				// are swallowed.
				action();
			}
			catch ( Exception e ) when ( TryHandleError( e, view ) )
			{
			}
		}

		public enum ExecutionStatus
		{
			Succeeded,
			Canceled,
			Failed
		}

		/// <summary>
		/// A shared instance whose CanExecute is always false. Executing it anyway throws
		/// LogicErrorException.
		/// </summary>
		public static RelayCommand DisabledCommand { get; } =
			new RelayCommand( () => { throw new LogicErrorException( "This command must never be executed." ); },
			                  () => false, false );

		public static void EnsureUIThread()
		{
			// Throws unless the caller runs on the UI dispatcher's thread, which requires
			// DispatcherHelper to have been initialized first.
			if ( !DispatcherHelper.UIDispatcher.CheckAccess() )
				throw new LogicErrorException( "This code must be executed on UI thread." );
		}

		public static void EnsureNonUIThread()
		{
			if ( DispatcherHelper.UIDispatcher.CheckAccess() )
				throw new LogicErrorException( "This code must not be executed on UI thread." );
		}
	}
}
