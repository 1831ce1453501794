/*
 * Builds the list of cultures that the executing assembly reports resources for, sorted by display
 * name, and preselects either the saved UI culture or the assembly's neutral resources language.
 * SetLanguage writes the selection back to configuration only when it differs from the item that
 * was preselected.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using GalaSoft.MvvmLight;
using Nordeno.Globalization;
using Print3dService;

namespace Troubleshooter
{
    public sealed class LanguageSelectorViewModel : ViewModelBase
    {
        private CultureItem _oldCulture;

        internal LanguageSelectorViewModel()
        {
            var neutralResourceLanguageAttribute = (NeutralResourcesLanguageAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), true).FirstOrDefault();

            // With no attribute, the culture name falls back to the empty string, which gives the
            // invariant culture.
            var defaultCulture = CultureInfo.GetCultureInfo(neutralResourceLanguageAttribute?.CultureName ?? string.Empty);

            var currentCulture = Configuration.LoadDefaultUICulture();

            Languages = Localization.GetCulturesForAssembly(Assembly.GetExecutingAssembly()).OrderBy(c => c.DisplayName).Select(c => new CultureItem { Culture = c }).ToArray();
            // First throws InvalidOperationException if neither the saved culture nor the default
            // culture is in the list. Both fields start on the same item instance.
            _oldCulture = Language = Languages.FirstOrDefault(c => c.Culture.Equals(currentCulture)) ?? Languages.First(c => c.Culture.Equals(defaultCulture));
        }

        private CultureItem _currentCulture;

        /// <summary>
        ///   Languages that can be selected.
        /// </summary>
        public CultureItem[] Languages { get; private set; }

        /// <summary>
        ///   Currently selected language.
        /// </summary>
        public CultureItem Language
        {
            get { return _currentCulture; }
            set { _currentCulture = value; }
        }

        internal void SetLanguage()
        {
            // CultureItem does not override Equals, so this is reference equality: a save happens
            // only after a different item from Languages has been assigned.
            if (!Language.Equals(_oldCulture))
            {
                ConfigurationServiceBase.SaveDefaultUICulture(Language.Culture);
            }
        }

        public sealed class CultureItem
        {
            public CultureInfo Culture { get; set; }

            public override string ToString()
            {
                // Gives any text rendering of the item the culture's display name.
                return Culture.DisplayName;
            }
        }
    }
}
