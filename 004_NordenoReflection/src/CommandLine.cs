/*
 * Compose quotes each argument by the same backslash-and-quote rules that RemoveFirstArgument
 * undoes, so one argument at a time can be peeled back off a composed line. IsParameter and
 * MatchParameter recognize switches by a leading dash or slash and compare the name without regard
 * to case.
 */
namespace Zendeno {
    /// <summary>
    /// Parses and composes command lines with the Windows quoting rules ("-name" or "/name" parameters).
    /// </summary>
    public static class CommandLine {
        public static bool IsParameter(string arg) {
            // A lone "-" or "/" has length 1, so it counts as an ordinary argument and not as a
            // parameter.
            return !string.IsNullOrEmpty(arg) && (arg.Length > 1) && ((arg[0] == '-') || (arg[0] == '/'));
        }

        public static bool MatchParameter(string arg, string name) {
            // Substring(1) drops only the one prefix character, so "--name" compares "-name" with
            // name and does not match.
            return IsParameter(arg) && string.Equals(arg.Substring(1), name, System.StringComparison.OrdinalIgnoreCase);
        }

        public static void ThrowBadArgument(string arg) {
            throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Unknown or misplaced command line argument '{0}'.", arg));
        }

        /// <summary>
        /// Joins arguments into one command line, quoting them so that they parse back unchanged.
        /// </summary>
        public static string Compose(System.Collections.Generic.IEnumerable<string> args) {
            var builder = new System.Text.StringBuilder();
            foreach (string arg in args) {
                if (builder.Length != 0) {
                    builder.Append(' ');
                }
                string value = arg ?? string.Empty;
                // An empty argument is quoted as "" too, since written bare it would vanish
                // between the separating spaces.
                if ((value.Length != 0) && (value.IndexOfAny(new[] { ' ', '\t', '\n', '"' }) < 0)) {
                    builder.Append(value);
                    continue;
                }
                builder.Append('"');
                int backslashes = 0;
                foreach (char c in value) {
                    if (c == '\\') {
                        ++backslashes;
                        continue;
                    }
                    // Backslashes matter only before a quote. A run of n backslashes before a
                    // quote becomes 2n+1: doubled, plus one to escape the quote. Elsewhere a run
                    // passes through unchanged. Example: a\"b gives a\\\"b.
                    builder.Append('\\', (c == '"') ? (backslashes * 2) + 1 : backslashes);
                    builder.Append(c);
                    backslashes = 0;
                }
                // Trailing backslashes are doubled so that they don't escape the closing quote.
                // Example: C:\my dir\ becomes "C:\my dir\\".
                builder.Append('\\', backslashes * 2);
                builder.Append('"');
            }
            return builder.ToString();
        }

        public static string RemoveFirstArgument(string commandLine) {
            return RemoveFirstArgument(commandLine, out _);
        }

        /// <summary>
        /// Splits the first argument off a command line and returns the rest of it as it is.
        /// </summary>
        public static string RemoveFirstArgument(string commandLine, out string argument) {
            var builder = new System.Text.StringBuilder();
            int i = 0;
            while ((i < commandLine.Length) && char.IsWhiteSpace(commandLine[i])) {
                ++i;
            }
            bool quoted = false;
            // Whitespace ends the argument only outside quotes; inside quotes it is kept as part
            // of the argument.
            for (; (i < commandLine.Length) && (quoted || !char.IsWhiteSpace(commandLine[i])); ++i) {
                int backslashes = 0;
                while ((i < commandLine.Length) && (commandLine[i] == '\\')) {
                    ++backslashes;
                    ++i;
                }
                if ((i < commandLine.Length) && (commandLine[i] == '"')) {
                    // Before a quote, 2n backslashes give n backslashes and the quote toggles
                    // quoting. 2n+1 give n backslashes and a literal quote. Example: \\" gives one
                    // backslash and opens or closes quoting.
                    builder.Append('\\', backslashes / 2);
                    if ((backslashes % 2) != 0) {
                        builder.Append('"');
                    } else {
                        quoted = !quoted;
                    }
                } else {
                    // Backslashes not followed by a quote are kept literally. At unquoted
                    // whitespace the loop breaks with i on that whitespace.
                    builder.Append('\\', backslashes);
                    if (i < commandLine.Length) {
                        if (!quoted && char.IsWhiteSpace(commandLine[i])) {
                            break;
                        }
                        builder.Append(commandLine[i]);
                    }
                }
            }
            argument = builder.ToString();
            // Min keeps the index within the string. TrimStart drops the separating whitespace,
            // and the rest keeps its original quoting for the next call.
            return commandLine.Substring(System.Math.Min(i, commandLine.Length)).TrimStart();
        }
    }
}
