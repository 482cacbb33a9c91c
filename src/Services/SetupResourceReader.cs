using System.IO;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Reads the resource files of the setup's working folder.
    /// </summary>
    public class SetupResourceReader : IResourceReader
    {
        private readonly string _folder;

        public SetupResourceReader(string folder)
        {
            _folder = folder;
        }

        public string ReadAllText(string fileName)
        {
            return File.ReadAllText(Path.Combine(_folder, fileName));
        }
    }
}
