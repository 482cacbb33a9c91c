using System.Globalization;
using System.Text.RegularExpressions;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Reads the progress out of Windows Installer messages.
    /// </summary>
    public static class WindowsInstallerMessageParser
    {
        private static readonly Regex ActionDataPattern = new Regex(@"^\s*(?<name>.*\S)\s+(?<progress>\d{1,3})%\s*$");

        /// <summary>
        /// Parses ActionData text of the form "&lt;action name&gt; &lt;n&gt;%".
        /// </summary>
        /// <returns>The action name and its progress, or null for other text.</returns>
        public static (string ActionName, int Progress)? ParseActionData(string text)
        {
            var match = ActionDataPattern.Match(text ?? string.Empty);

            if (!match.Success)
            {
                return null;
            }

            return (match.Groups["name"].Value, int.Parse(match.Groups["progress"].Value, CultureInfo.InvariantCulture));
        }
    }
}
