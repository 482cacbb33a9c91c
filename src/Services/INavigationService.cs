using System.Threading.Tasks;
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Navigates between the wizard's pages by route.
    /// </summary>
    public interface INavigationService
    {
        string CurrentSource { get; }

        bool IsPassive { get; }

        Task NavigateTo(string route);

        Task NavigateBack();

        Task NavigateToErrorPage(string errorMessage);

        void Close();

        /// <summary>
        /// Sets the installation mode and the wizard's steps for it.
        /// </summary>
        /// <param name="isPassive">No page collects the user's configuration (a passive run).</param>
        void Configure(InstallationMode installationMode, bool isPassive = false, bool isModify = false);
    }
}
