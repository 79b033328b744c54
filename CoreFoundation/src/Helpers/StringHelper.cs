using System;
using System.Text;

namespace CoreFoundation.Helpers {
    /// <summary>
    /// Case-insensitive comparisons (ordinal) and text clean-up.
    /// </summary>
    public static class StringHelper {
        public static bool IEquals(string a, string b) {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Equal for strings that IEquals finds equal.
        /// </summary>
        public static int LowerHashCode(string s) {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(s);
        }

        public static bool IStartsWith(string s, string prefix) {
            return s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IEndsWith(string s, string suffix) {
            return s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes a leading byte order mark of the encoding; null and empty text pass through.
        /// </summary>
        public static string TrimBom(string s, Encoding encoding) {
            var bom = encoding.GetString(encoding.GetPreamble());
            if (string.IsNullOrEmpty(s) || bom.Length == 0 || !s.StartsWith(bom, StringComparison.Ordinal)) {
                return s;
            }
            return s.Substring(bom.Length);
        }

        /// <summary>
        /// Turns "\r\n" and "\r" line ends into "\n".
        /// </summary>
        public static string AdjustWrap(string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }
            return s.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
