using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using EmbeddedUI.Services.SystemValidation;

namespace EmbeddedUI.ViewModels.SystemValidation
{
    /// <summary>
    /// One row of the system validation page: a check and its result once it is known.
    /// </summary>
    public partial class PrerequisiteCheckViewModel : ObservableObject
    {
        private readonly IPrerequisiteCheck _check;

        /// <summary>
        /// Checking until the check has run.
        /// </summary>
        [ObservableProperty]
        private CheckResultStatus _status = CheckResultStatus.Checking;

        [ObservableProperty]
        private string _detail;

        public PrerequisiteCheckViewModel(IPrerequisiteCheck check)
        {
            _check = check;
            Title = check.Title;
        }

        public string Title { get; }

        /// <summary>
        /// Runs the check and shows its result.
        /// </summary>
        public async Task RunAsync()
        {
            var result = await _check.ValidateAsync();

            Status = result.Status;
            Detail = result.Detail;
        }
    }
}
