/*
 * Reads the migration file's list of entries and its date, formatted for the current culture, and
 * reports success as a bool alongside both out values. A missing file, or any exception while
 * reading, yields an empty array, an empty string and false.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using DTMSetup.Migration;
using System.Globalization;

namespace EmbeddedUI.Services
{
    public class MigrationFileReader : IMigrationFileReader
    {
        [ExcludeFromCodeCoverage]
        public bool TryRead(out string[] list, out string date)
        {
            var migrationFile = new MigrationFile();
            if (!migrationFile.Exists())
            {
                list = Array.Empty<string>();
                date = string.Empty;
                return false;
            }

            try
            {
                // ToArray runs inside the try, so errors raised while the list is enumerated are
                // caught as well.
                list = migrationFile.ReadList().ToArray();
                date = migrationFile.GetDate(CultureInfo.CurrentCulture);
                return true;
            }
            catch
            {
                // Migration file has illegal format.
                list = Array.Empty<string>();
                date = string.Empty;
                return false;
            }
        }
    }
}
