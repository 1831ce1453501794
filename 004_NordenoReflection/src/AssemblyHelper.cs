namespace Nordeno.Reflection {
    public static class AssemblyHelper {
        public static string GetAssemblyDirectory(System.Type type) {
            // GetFullPath normalizes Location before the folder part is taken from it.
            return System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(type.Assembly.Location));
        }

        public static System.Version GetAssemblyVersion(System.Type type) {
            return type.Assembly.GetName().Version;
        }

        public static string GetAssemblyTitle(System.Type type) {
            System.Reflection.AssemblyTitleAttribute title = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(type.Assembly, typeof(System.Reflection.AssemblyTitleAttribute));
            // Falls back to the assembly's simple name when the title attribute is missing or its
            // text is empty.
            return (title != null) && !string.IsNullOrEmpty(title.Title) ? title.Title : type.Assembly.GetName().Name;
        }

        public static string GetAssemblyCopyright(System.Type type) {
            System.Reflection.AssemblyCopyrightAttribute copyright = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(type.Assembly, typeof(System.Reflection.AssemblyCopyrightAttribute));
            return copyright?.Copyright ?? string.Empty;
        }
    }
}
