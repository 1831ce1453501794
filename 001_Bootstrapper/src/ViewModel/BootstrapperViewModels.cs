/*
 * View models for the bootstrapper's screens: language choice, license acceptance with telemetry
 * flags, repair or uninstall, and a prompt listing objects in use. Their commands do no work
 * themselves. They only raise events, or, for the objects prompt, record which of three commands
 * ran, so the hosting code subscribes to decide what happens next. Setters raise change
 * notifications so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Bootstrapper.ViewModel
{
	public sealed class LanguageSelection : ViewModelBase
	{
		public LanguageSelection(IEnumerable<CultureInfo> cultures, CultureInfo currentCulture, CultureInfo defaultCulture)
		{
			// Sorting by display name gives an alphabetical list, and the wrapper's ToString
			// supplies the text each entry shows.
			Languages = cultures.OrderBy(c => c.DisplayName).Select(c => new CultureItem() { Culture = c }).ToArray();
			// Prefers the current culture when it is listed, otherwise the default. First throws
			// if the default is also missing, which CreateFromAssemblyLanguages prevents by always
			// adding it.
			Language = Languages.FirstOrDefault(c => c.Culture.Equals(currentCulture)) ?? Languages.First(c => c.Culture.Equals(defaultCulture));
			Continue = new RelayCommand(a => ContinueExecuted?.Invoke());
			Exit = new RelayCommand(a => ExitExecuted?.Invoke());
		}

		public string Title { get; set; }
		public CultureItem[] Languages { get; private set; }
		public CultureItem Language { get { return _currentCulture; } set { _currentCulture = value; RaisePropertyChanged(() => Language); } }
		private CultureItem _currentCulture;

		public RelayCommand Continue { get; private set; }
		public event Action ContinueExecuted;
		public static LanguageSelection CreateFromAssemblyLanguages(Assembly assembly)
		{
			// Each subdirectory beside the assembly whose name is a culture name, such as de, adds
			// that culture. Other folder names throw CultureNotFoundException and are skipped.
			var dirs = Directory.EnumerateDirectories(Path.GetDirectoryName(assembly.Location));
			var cultures = new List<CultureInfo>();
			foreach (var d in dirs)
			{
				try
				{
					cultures.Add(CultureInfo.GetCultureInfo(Path.GetFileName(d)));
				}
				catch (CultureNotFoundException) { }
			}

			var defaultCulture = Localization.GetCultureOfNeutralResources(assembly);
			// Guarantees the neutral-resources culture is offered even without its own folder,
			// which the constructor's fallback lookup depends on.
			if(!cultures.Any(c => c.Equals(defaultCulture)))
				cultures.Add(defaultCulture);

			return new LanguageSelection(cultures, Localization.CurrentLanguage, defaultCulture);
		}

		public ICommand Exit { get; private set; }
		public event Action ExitExecuted;

		public sealed class CultureItem
		{
			public CultureInfo Culture { get; set; }
			public override string ToString() => Culture.DisplayName;
		}
	}

	public sealed class LicenseAgreement : ViewModelBase
	{
		public LicenseAgreement()
		{
			// The second delegate makes Install executable only while Accepted is true.
			Install = new RelayCommand(a => InstallExecuted?.Invoke(), a => Accepted);
		}

		public string LicenseFile { get; set; }
		public RelayCommand Install { get; private set; }
		public event Action InstallExecuted;

		public bool IsTelemetryAware
		{
			get { return _isTelemetryAware; }
			set { _isTelemetryAware = value; RaisePropertyChanged(nameof(IsTelemetryAware)); }
		}
		private bool _isTelemetryAware = false;

		public bool IsTelemetryEnabled
		{
			get { return _isTelemetryEnabled; }
			set { _isTelemetryEnabled = value; RaisePropertyChanged(nameof(IsTelemetryEnabled)); }
		}
		private bool _isTelemetryEnabled = false;

		public bool Accepted
		{
			get { return _accepted; }
			// Makes bound controls re-query Install's CanExecute, so the command enables or
			// disables as acceptance changes.
			set { _accepted = value; RaisePropertyChanged(nameof(Accepted)); Install.RaiseCanExecuteChanged(); }
		}
		private bool _accepted = false;
	}

	public sealed class Maintenance : ViewModelBase
	{
		public Maintenance()
		{
			Repair = new RelayCommand(a => RepairExecuted?.Invoke());
			Uninstall = new RelayCommand(a => UninstallExecuted?.Invoke());
		}

		public ICommand Repair { get; private set; }
		public event Action RepairExecuted;

		public ICommand Uninstall { get; private set; }
		public event Action UninstallExecuted;
	}

	public sealed class ObjectsInUse : PropertyNotifyBase
	{
		public ObjectsInUse()
		{
			Command1 = new RelayCommand(a => RaiseCommandExecuted(1));
			Command2 = new RelayCommand(a => RaiseCommandExecuted(2));
			Command3 = new RelayCommand(a => RaiseCommandExecuted(3));
		}

		public IEnumerable<string> Objects { get; set; }
		public string Header { get; set; }
		public string Description { get; set; }
		public string Command1Title { get; set; }
		public string Command2Title { get; set; }
		public string Command3Title { get; set; }
		public ICommand Command1 { get; private set; }
		public ICommand Command2 { get; private set; }
		public ICommand Command3 { get; private set; }
		public event EventHandler CommandExecuted;
		public int LastExecutedCommandIndex { get; private set; }
		private void RaiseCommandExecuted(int index)
		{
			// Set before raising because the event carries no data. Handlers read this value (1, 2
			// or 3) to learn which command fired.
			LastExecutedCommandIndex = index;
			CommandExecuted?.Invoke(this, EventArgs.Empty);
		}
	}
}
