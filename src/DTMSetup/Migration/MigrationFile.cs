using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DTMSetup.Registry;

namespace DTMSetup.Migration
{
    /// <summary>
    /// The pending DTM registry migration file in the container folder: an ISO date on the first
    /// line, then one DTM ProgID a line.
    /// </summary>
    public class MigrationFile
    {
        public const string FileName = "RegistryMigration.txt";

        private readonly string _path = Path.Combine(RegistryHelper.GetRegistryContainerPath(), FileName);

        public bool Exists()
        {
            return File.Exists(_path);
        }

        public IEnumerable<string> ReadList()
        {
            return File.ReadAllLines(_path).Skip(1).Where(line => !string.IsNullOrWhiteSpace(line)).Select(line => line.Trim());
        }

        /// <summary>
        /// Gets the date of the migration formatted for <paramref name="culture"/>; a bad date throws.
        /// </summary>
        public string GetDate(CultureInfo culture)
        {
            var date = System.DateTime.ParseExact(File.ReadLines(_path).First().Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);

            return date.ToString("d", culture);
        }
    }
}
