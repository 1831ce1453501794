using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Reads bundle variables, formatted by the engine.
    /// </summary>
    public static class WixHelper
    {
        public static bool TryGetStringVariable(Engine engine, string name, out string value)
        {
            value = engine.StringVariables.Contains(name) ? engine.FormatString(engine.StringVariables[name]) : null;
            return value != null;
        }

        public static string GetStringVariable(Engine engine, string name) => engine.FormatString(engine.StringVariables[name]);

        /// <summary>
        /// Reads a variable holding a number (0 is false), "yes"/"no" or "true"/"false"; <paramref name="defaultValue"/> when it is not set.
        /// </summary>
        public static bool GetBooleanVariableOrDefault(Engine engine, string name, bool defaultValue)
        {
            if (!TryGetStringVariable(engine, name, out var value) || string.IsNullOrEmpty(value))
                return defaultValue;

            if (long.TryParse(value, out var number))
                return number != 0;

            return string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
