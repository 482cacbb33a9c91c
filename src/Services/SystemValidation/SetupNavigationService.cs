/*
 * Runs the setup wizard's page flow inside the main window. Each route is resolved to a view
 * registered under that key and placed in the window's content area, while a stack of visited
 * routes lets the user go back. The window's step indicator follows that stack: it moves forward
 * on each navigation, back one on NavigateBack, and jumps to its last step for the fatal error
 * page. Configure must run first, because it records the installation mode and chooses the step
 * list that the navigation methods move the index over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EmbeddedUI.Models;
using EmbeddedUI.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Implementation of the interface for navigating between views in Setup.
/// </summary>
[ExcludeFromCodeCoverage]
public class SetupNavigationService : INavigationService
{
    /// <summary>
    /// Resource keys for the step titles, which the Get...Steps methods look up to build the
    /// indicator's lists.
    /// </summary>
    private static string _welcomeWizardStepTitleKey = "ProcessStep_Welcome";
    private static string _licenseWizardStepTitleKey = "ProcessStep_License";
    private static string _validationWizardStepTitleKey = "ProcessStep_SystemValidation";
    private static string _selectionWizardStepTitleKey = "ProcessStep_Selection";
    private static string _overviewWizardStepTitleKey = "ProcessStep_Overview";
    private static string _installWizardStepTitleKey = "ProcessStep_Install";
    private static string _uninstallWizardStepTitleKey = "ProcessStep_Uninstall";
    private static string _repairWizardStepTitleKey = "ProcessStep_Repair";
    private static string _finishWizardStepTitleKey = "ProcessStep_Finish";
    private static string _helpWizardStepTitleKey = "ProcessStep_Help";

    private readonly MainWindow _contentControl;
    private readonly IServiceProvider _serviceProvider;
    private readonly SetupApplicationInfo _setupApplicationInfo;
    /// <summary>
    /// Routes shown so far, newest on top, so the top is the page now displayed.
    /// </summary>
    private readonly Stack<string> _history;

    public SetupNavigationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _contentControl = _serviceProvider.GetRequiredService<MainWindow>();
        _setupApplicationInfo = _serviceProvider.GetRequiredService<SetupApplicationInfo>();
        _history = new Stack<string>();
    }

    /// <summary>
    /// This stays empty until at least two routes are on the stack, so the first page shown reports
    /// an empty string.
    /// </summary>
    public string CurrentSource => _history.Count <= 1 ? string.Empty : _history.Peek();

    public bool IsPassive { get; private set; }

    public async Task NavigateTo(string route)
    {
        // The route is pushed whatever ReplaceView returns, so an unregistered route still enters
        // the history while the previous view stays on screen.
        await ReplaceView(route);
        _history.Push(route);

        // The error page jumps to the last step; with the seven install steps that is index 6. The
        // first navigation leaves the index alone because the history then holds one route, and
        // each later navigation advances it by one.
        if (route == "page:fatalerror")
        {
            _contentControl.ProcessNavigationControl.CurrentIndex = _contentControl.ProcessNavigationControl.Items.Count - 1;
        }
        else if (_history.Count > 1)
        {
            _contentControl.ProcessNavigationControl.CurrentIndex += 1;
        }
    }

    public async Task NavigateBack()
    {
        // Going back needs the current page plus an earlier one. The current route is popped, and
        // the route beneath it, now on top, is shown again without being pushed a second time.
        if (_history.Count >= 2)
        {
            _history.Pop();
            var previousSource = _history.Peek();

            await ReplaceView(previousSource!);

            _contentControl.ProcessNavigationControl.CurrentIndex -= 1;
        }
    }

    public async Task NavigateToErrorPage(string errorMessage)
    {
        // The message is stored before navigating, so it is already in the shared application info
        // when the error view is shown.
        _setupApplicationInfo.LastError = errorMessage;

        await NavigateTo("page:fatalerror");
    }

    public void Close()
    {
        // BeginInvoke queues the close on the window's UI thread, so this can be called from other
        // threads and returns before the window has closed.
        _contentControl.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { _contentControl.Close(); }));
    }

    public void Configure(InstallationMode installationMode, bool isPassive = false, bool isModify = false)
    {
        // Only the Uninstall case uses this, to add the validation, selection and overview steps
        // before uninstalling.
        var isModifyUninstall = isModify && installationMode == InstallationMode.Uninstall;

        // The mode is recorded even for passive runs, which return before any step list is built
        // and leave the indicator empty.
        _setupApplicationInfo.InstallationMode = installationMode;

        if (isPassive)
        {
            IsPassive = true;
            _contentControl.ProcessNavigationControl.ItemsSource = null;
            return;
        }

        var localizer = _serviceProvider.GetRequiredService<IStringLocalizer>();

        switch (installationMode)
        {
            case InstallationMode.Unknown:
                _contentControl.ProcessNavigationControl.ItemsSource = null;
                break;

            case InstallationMode.Install:
                _contentControl.ProcessNavigationControl.ItemsSource = GetInstallSteps(localizer);
                break;

            case InstallationMode.Uninstall:
                _contentControl.ProcessNavigationControl.ItemsSource = isModifyUninstall ?
                    GetModifyUninstallSteps(localizer) :
                    GetUninstallSteps(localizer);
                break;

            case InstallationMode.Repair:
                _contentControl.ProcessNavigationControl.ItemsSource = GetRepairSteps(localizer);
                break;

            case InstallationMode.Modify:
                _contentControl.ProcessNavigationControl.ItemsSource = GetModifySteps(localizer);
                break;

            case InstallationMode.Help:
                _contentControl.ProcessNavigationControl.ItemsSource = GetHelpSteps(localizer);
                break;

            default:
                break;
        }
    }

    private Task<bool> ReplaceView(string route)
    {
        // GetKeyedService yields null when nothing is registered under the route; the content area
        // then keeps its previous view and false is returned.
        var view = _serviceProvider.GetKeyedService<FrameworkElement>(route);

        if (view is null)
        {
            return Task.FromResult(false);
        }

        _contentControl.ContentArea.Content = view;

        return Task.FromResult(true);
    }

    private static LocalizedString[] GetInstallSteps(IStringLocalizer stringLocalizer)
    {
        // The array order is the order the indicator shows, and NavigateTo moves one step per
        // page, so pages must be visited in this order for the highlight to match.
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_licenseWizardStepTitleKey],
            stringLocalizer[_validationWizardStepTitleKey],
            stringLocalizer[_selectionWizardStepTitleKey],
            stringLocalizer[_overviewWizardStepTitleKey],
            stringLocalizer[_installWizardStepTitleKey],
            stringLocalizer[_finishWizardStepTitleKey]
        };
    }

    private static LocalizedString[] GetUninstallSteps(IStringLocalizer stringLocalizer)
    {
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_uninstallWizardStepTitleKey],
            stringLocalizer[_finishWizardStepTitleKey]
        };
    }

    private static LocalizedString[] GetModifySteps(IStringLocalizer stringLocalizer)
    {
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_validationWizardStepTitleKey],
            stringLocalizer[_selectionWizardStepTitleKey],
            stringLocalizer[_overviewWizardStepTitleKey],
            stringLocalizer[_installWizardStepTitleKey],
            stringLocalizer[_finishWizardStepTitleKey]
        };
    }

    private static LocalizedString[] GetModifyUninstallSteps(IStringLocalizer stringLocalizer)
    {
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_validationWizardStepTitleKey],
            stringLocalizer[_selectionWizardStepTitleKey],
            stringLocalizer[_overviewWizardStepTitleKey],
            stringLocalizer[_uninstallWizardStepTitleKey],
            stringLocalizer[_finishWizardStepTitleKey]
        };
    }

    private static LocalizedString[] GetRepairSteps(IStringLocalizer stringLocalizer)
    {
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_repairWizardStepTitleKey],
            stringLocalizer[_finishWizardStepTitleKey]
        };
    }

    private static LocalizedString[] GetHelpSteps(IStringLocalizer stringLocalizer)
    {
        return new[]
        {
            stringLocalizer[_welcomeWizardStepTitleKey],
            stringLocalizer[_helpWizardStepTitleKey]
        };
    }
}
