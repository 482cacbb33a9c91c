using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Represents a prerequisite check to validate the state of other executed processes.
/// </summary>
public class RunningProcessCheck: IPrerequisiteCheck
{
    private readonly IProcessWrapper _process;
    private readonly IStringLocalizer _stringLocalizer;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunningProcessCheck"/> class.
    /// </summary>
    public RunningProcessCheck(IProcessWrapper process, IStringLocalizer stringLocalizer)
    {
        Title = stringLocalizer.GetString("RunningProcess_Text");
        _process = process;
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Gets the localized title of the prerequisite check.
    /// </summary>
    public LocalizedString Title { get; }

    /// <summary>
    /// Gets the processes to check.
    /// </summary>
    /// <remarks>
    /// Tuple with the process name and the localized error message representation
    /// </remarks>
    public IList<(string Name, string Error)> ProcessToCheck { get; } = new List<(string Name, string Error)>();

    /// <summary>
    /// Performs an asynchronous validation to determine if another process is running.
    /// </summary>
    public async Task<PrerequisiteCheckResult> ValidateAsync()
    {
        return await Task.Run(Validate);
    }

    private PrerequisiteCheckResult Validate()
    {
        // Stops at the first running process in list order, so only that one is named in the
        // error.
        foreach (var (Name, Error) in ProcessToCheck)
        {
            if (_process.GetProcessesByName(Name).Any())
            {
                var message = _stringLocalizer.GetString("RunningProcess_Error", Error);

                return new PrerequisiteCheckResult(CheckResultStatus.Error, message);
            }
        }

        // On success every checked entry's message is listed, one per line; an empty list gives an
        // empty argument.
        var ok = _stringLocalizer.GetString("RunningProcess_Ok", string.Join(Environment.NewLine, ProcessToCheck.Select(x => x.Error)));

        return new PrerequisiteCheckResult(CheckResultStatus.Success, ok);
    }
}
