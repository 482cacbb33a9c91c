using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedUI;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Logging.Abstractions;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

public class SanityTests
{
    private sealed class TestBA : GalmeRio
    {
        public TestBA() { engine = new Engine(this, new BootstrapperCommand(new[] { "/install" }, AppContext.BaseDirectory)); }
        public IEngine E => engine;
    }

    private sealed class Locator : IContainerFileLocator
    {
        public string GetSourceContainerPath() => "/tmp/src";
        public string GetTargetContainerPath(string s) => "/tmp/tgt";
    }
    private sealed class Folder : IReadOnlyInstallFolder { public string Path => "/tmp/x/y"; }

    [Fact]
    public async Task Install()
    {
        var ba = new TestBA();
        var info = new SetupApplicationInfo { InstallationMode = InstallationMode.Install };
        var installer = new BootstrapperAppInstaller(ba.E, (n, v) => ba.E.SetVariableString(n, v, false), info, new Locator(), NullLogger<BootstrapperAppInstaller>.Instance, new Folder(), ba);
        var code = await installer.InstallAsync(new Progress<ProgressUpdateMessage>(), CancellationToken.None);
        Assert.Equal(0, code);
        Assert.Equal("/tmp", ba.E.GetVariableString("INSTALLROOTFOLDER"));
    }
}
