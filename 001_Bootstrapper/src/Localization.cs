using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Bootstrapper
{
    /// <summary>
    /// The language of the setup: its resources and its localized payload files.
    /// </summary>
    public static class Localization
    {
        public static CultureInfo CurrentLanguage => CultureInfo.CurrentUICulture;

        public static void ActivateLanguage(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Resources.MainWindow.Culture = culture;
            Resources.HelpWindow.Culture = culture;
        }

        public static CultureInfo GetCultureOfNeutralResources(Assembly assembly)
        {
            var attribute = assembly.GetCustomAttribute<NeutralResourcesLanguageAttribute>();
            return attribute == null ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(attribute.CultureName);
        }

        /// <summary>
        /// Finds a payload file in the folder of the current language or of its parent languages, else beside this assembly.
        /// </summary>
        public static string LocateFile(string fileName)
        {
            var directory = Path.GetDirectoryName(typeof(Localization).Assembly.Location);
            for (var culture = CurrentLanguage; !culture.Equals(CultureInfo.InvariantCulture); culture = culture.Parent)
            {
                var path = Path.Combine(directory, culture.Name, fileName);
                if (File.Exists(path))
                    return path;
            }

            return Path.Combine(directory, fileName);
        }

        /// <summary>
        /// Asks for the language among those the setup ships resources for.
        /// </summary>
        /// <returns>The chosen language, or <see langword="null"/> if the user exits.</returns>
        public static CultureInfo ShowLanguageSelectionDialog(string title)
        {
            var viewModel = ViewModel.LanguageSelection.CreateFromAssemblyLanguages(typeof(Localization).Assembly);
            viewModel.Title = title;

            var dialog = new LanguageSelectionWindow { DataContext = viewModel };
            viewModel.ContinueExecuted += () => dialog.DialogResult = true;
            viewModel.ExitExecuted += dialog.Close;

            return dialog.ShowDialog() == true ? viewModel.Language.Culture : null;
        }
    }
}
