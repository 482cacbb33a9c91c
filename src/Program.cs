/*
 * Wraps a console, builds the GalmeRio application with the console's attached state, and hands it
 * to the WiX managed bootstrapper host; Main always returns 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using WixToolset.BootstrapperApplicationApi;

namespace EmbeddedUI;

internal static class Program
{
    [ExcludeFromCodeCoverage]
    [STAThread]
    private static int Main()
    {
        using (var console = new Services.WizardConsole())
        {
            var application = new GalmeRio
            {
                AttachedToConsole = console.IsAttached
            };

            ManagedBootstrapperApplication.Run(application);
            return 0;
        }
    }
}
