namespace EmbeddedUI.Services
{
    /// <summary>
    /// Sets an installer property (an engine variable) that the packages read.
    /// </summary>
    public delegate void SetInstallerProperty(string name, string value);

    /// <summary>
    /// Gets an installer property (an engine variable), formatted.
    /// </summary>
    public delegate string GetInstallerProperty(string name);
}
