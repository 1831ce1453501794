/*
 * Drives one bootstrapper run and ends it with an exit code. Run copies Name=Value command-line
 * arguments into the engine's string variables, loads package data, derives a title, then takes
 * one of four paths: a modal help window, a layout build, the interactive main window or a quiet
 * installation. The last three share a Director and block in Dispatcher.Run until the dispatcher
 * is shut down, after which the director's Status becomes the result. Exceptions are mapped to
 * HRESULTs before Engine.Quit receives the result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Bootstrapper.ViewModel;
using Microsoft.Tools.WindowsInstallerXml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    public class BootstrapperApp : BootstrapperApplication
    {
        protected override void Run()
        {
            DispatcherHelper.Initialize();

            // Default exit code, kept unless director.Status is read or an exception is caught;
            // 1603 becomes 0x80070643.
            var result = WinApi.HRESULT_FROM_WIN32(WinApi.ERROR_INSTALL_FAILURE);
            Engine.Log(LogLevel.Verbose, "Running bootstrapper...");

            try
            {
                bool displayUserInterface =
                    (Command.Display == Display.Full || Command.Display == Display.Passive) &&
                    Command.Action != LaunchAction.Layout;

                // Runs before GetProductTitle, which reads UseBundleName from the same variables,
                // so UseBundleName=yes on the command line switches the title to the bundle name.
                ParseCommandLineArguments();

                var data = BootstrapperAppData.Load();

                string title = GetProductTitle(data);

                if (Command.Action == LaunchAction.Help)
                {
                    var helpWindow = new HelpWindow();

                    var viewModel = new ViewModel.HelpWindow();
                    viewModel.Title = title;
                    viewModel.Close = new RelayCommand(a => helpWindow.Close());

                    helpWindow.DataContext = viewModel;
                    // Blocks until the Close command shuts the window; no Director is created, so
                    // result keeps its default.
                    helpWindow.ShowDialog();
                }
                else
                {
                    var director = new Director(this, data);

                    if (Command.Action == LaunchAction.Layout)
                    {
                        var builder = new LayoutBuilder(director);
                        // Dispatcher.Run below only returns after this shutdown, so Completed must
                        // be raised for the run to end.
                        builder.Completed += () => DispatcherHelper.UIDispatcher.InvokeShutdown();

                        Dispatcher.Run();
                    }
                    else if (displayUserInterface)
                    {
                        Engine.Log(LogLevel.Verbose, "Showing UI...");

                        // A /language: argument skips the selection dialog; a null from the dialog
                        // ends the run with ERROR_INSTALL_USEREXIT.
                        var cultureInfo = GetStartUpLanguage() ?? Localization.ShowLanguageSelectionDialog(title);

                        if (cultureInfo != null)
                        {
                            director.ActivateLanguage(cultureInfo);

                            var window = new MainWindow();
                            var viewModel = new ViewModel.MainWindow(director, new WindowInteropHelper(window).EnsureHandle());
                            viewModel.Title = title;

                            window.DataContext = viewModel;
                            window.Show();

                            Dispatcher.Run();
                        }
                        else
                        {
                            director.SetWindowsError(WinApi.ERROR_INSTALL_USEREXIT);
                        }
                    }
                    else
                    {
                        // A quiet run without the Universal CRT fails at once with
                        // ERROR_INSTALL_FAILURE instead of starting.
                        if (director.UniversalCrtInstalled == false)
                        {
                            director.SetWindowsError(WinApi.ERROR_INSTALL_FAILURE);
                        }
                        else
                        {
                            var installation = new QuietInstallation(director);

                            var cultureInfo = GetStartUpLanguage();
                            // Unlike the UI path, no dialog is shown here; without a valid
                            // /language: argument nothing is activated.
                            if (cultureInfo != null) director.ActivateLanguage(cultureInfo);

                            installation.Completed += () => DispatcherHelper.UIDispatcher.InvokeShutdown();

                            Dispatcher.Run();
                        }
                    }

                    result = director.Status;
                }
            }
            catch (Win32Exception ex)
            {
                // Win32Exception, as thrown by WinApi.MsiGetProductInfoWrapper, supplies its
                // ErrorCode directly.
                result = ex.ErrorCode;
                Engine.Log(LogLevel.Error, ex.ToString());
            }
            catch (Exception ex)
            {
                // Other exceptions, such as Last() on an empty package list in GetProductTitle,
                // become their HRESULT.
                result = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                Engine.Log(LogLevel.Error, ex.ToString());
            }

            Engine.Quit(result);
        }

        /// <summary>
        /// Takes the first argument starting with /language:, ignoring case, and returns the
        /// specific culture it names, so /language:de gives de-DE; no such argument or an unknown
        /// name returns null.
        /// </summary>
        private System.Globalization.CultureInfo GetStartUpLanguage()
        {
            string languageToken = Command.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("/language:", StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrEmpty(languageToken))
            {
                try
                {
                    return System.Globalization.CultureInfo.CreateSpecificCulture(languageToken.Substring("/language:".Length));
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Splits at the first '=' only: A=B=C gives Name A and Value B=C, and an argument without
        /// '=' such as /language:de is skipped.
        /// </summary>
        private static bool TryParsePropertyDefinition(string text, out PropertyDefinition property)
        {
            int index = text.IndexOf('=');

            if (index < 0)
            {
                property = default(PropertyDefinition);
                return false;
            }
            property = new PropertyDefinition
            {
                Name = text.Substring(0, index),
                Value = text.Substring(index + 1)
            };
            return true;
        }

        private struct PropertyDefinition
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private void ParseCommandLineArguments()
        {
            foreach (string argument in Command.GetCommandLineArgs())
            {
                PropertyDefinition property;
                if (TryParsePropertyDefinition(argument, out property))
                {
                    // A later argument with the same name overwrites the earlier value.
                    Engine.StringVariables[property.Name] = property.Value;
                }
            }
        }

        private string GetProductTitle(BootstrapperAppData data)
        {
            // The bundle name is used only when UseBundleName equals yes ignoring case; otherwise
            // the title is the DisplayName of the last WixPackageProperties entry in the data
            // file.
            if (Engine.StringVariables.Contains("UseBundleName") &&
                StringComparer.OrdinalIgnoreCase.Compare(Engine.StringVariables["UseBundleName"], "yes") == 0)
            {
                return Engine.StringVariables["WixBundleName"];
            }
            else
            {
                return data.Packages.Last().DisplayName;
            }
        }
    }
}
