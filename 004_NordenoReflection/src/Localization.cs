namespace Nordeno.Globalization {
    public static class Localization {
        /// <summary>
        /// Marks a user-interface text for translation; the product ships its neutral (English) texts only.
        /// </summary>
        public static string LOCALIZE(string text) {
            return text;
        }

        /// <summary>
        /// Gets the cultures an assembly has texts for: its neutral resources language and the cultures of its satellite assemblies beside it.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Globalization.CultureInfo> GetCulturesForAssembly(System.Reflection.Assembly assembly) {
            var neutral = (System.Resources.NeutralResourcesLanguageAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(System.Resources.NeutralResourcesLanguageAttribute));
            var cultures = new System.Collections.Generic.List<System.Globalization.CultureInfo> { System.Globalization.CultureInfo.GetCultureInfo(neutral?.CultureName ?? string.Empty) };
            var satellite = assembly.GetName().Name + ".resources.dll";
            foreach (var directory in System.IO.Directory.GetDirectories(System.IO.Path.GetDirectoryName(assembly.Location))) {
                if (!System.IO.File.Exists(System.IO.Path.Combine(directory, satellite)))
                    continue;
                try {
                    cultures.Add(System.Globalization.CultureInfo.GetCultureInfo(System.IO.Path.GetFileName(directory)));
                } catch (System.Globalization.CultureNotFoundException) {
                    // not a culture's folder
                }
            }
            return cultures;
        }
    }
}
