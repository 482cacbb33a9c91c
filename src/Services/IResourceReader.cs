namespace EmbeddedUI.Services
{
    /// <summary>
    /// Reads a resource file of the setup.
    /// </summary>
    public interface IResourceReader
    {
        string ReadAllText(string fileName);
    }
}
