namespace EmbeddedUI.Services
{
    /// <summary>
    /// Represents a mechanism for reading DTM migration files.
    /// </summary>
    public interface IMigrationFileReader
    {
        /// <summary>
        /// Attempts to read migration data and return the result as an out parameter.
        /// </summary>
        /// <returns><c>true</c> if a registry migration file exists; otherwise, <c>false</c></returns>
        bool TryRead(out string[] list, out string date);
    }
}
