using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EmbeddedUI;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace EmbeddedUI.Tests;

/// <summary>Tests that fill the process's one in-memory registry run one at a time.</summary>
[CollectionDefinition("Registry", DisableParallelization = true)]
public class RegistryCollection
{
}

/// <summary>The BA bound to the Burn engine stand-in, as ManagedBootstrapperApplication.Run binds it.</summary>
public sealed class TestBootstrapper : GalmeRio
{
    public TestBootstrapper(params string[] args)
    {
        engine = new Engine(this, new BootstrapperCommand(args, AppContext.BaseDirectory));
    }

    public IEngine BoundEngine => engine;
}

/// <summary>A localizer that gives the key, followed by the arguments, as text.</summary>
public sealed class FakeLocalizer : IStringLocalizer
{
    public LocalizedString this[string name] => new LocalizedString(name, name);

    public LocalizedString this[string name, params object[] arguments] =>
        new LocalizedString(name, arguments.Length == 0 ? name : name + ":" + string.Join("|", arguments));

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => Enumerable.Empty<LocalizedString>();
}

/// <summary>Records the routes gone to and the modes configured.</summary>
public sealed class FakeNavigation : INavigationService
{
    public List<string> Routes { get; } = new List<string>();

    public List<(InstallationMode Mode, bool IsPassive, bool IsModify)> Configured { get; } = new();

    public bool Closed { get; private set; }

    public string CurrentSource => Routes.LastOrDefault() ?? string.Empty;

    public bool IsPassive { get; set; }

    public Task NavigateTo(string route)
    {
        Routes.Add(route);
        return Task.CompletedTask;
    }

    public Task NavigateBack()
    {
        Routes.Add("back");
        return Task.CompletedTask;
    }

    public Task NavigateToErrorPage(string errorMessage)
    {
        Routes.Add("page:fatalerror");
        return Task.CompletedTask;
    }

    public void Close() => Closed = true;

    public void Configure(InstallationMode installationMode, bool isPassive = false, bool isModify = false) =>
        Configured.Add((installationMode, isPassive, isModify));
}

/// <summary>Answers the cancel question as a test says.</summary>
public sealed class FakeCancelDialog : ICancelDialogBox
{
    public bool AnswerCancel { get; set; } = true;

    public void Show(bool showWelcomeInDuringInstallationMessage, Action cancel, Action continueInstallation)
    {
        (AnswerCancel ? cancel : continueInstallation)();
    }
}
