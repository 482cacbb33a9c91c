// Stand-in for the WiX Burn engine's managed BA API: Run does the host's part that Burn does for a
// managed BA. It builds the command from the process's arguments, binds the engine stand-in, calls
// OnCreate and Run, then raises Destroy and calls OnShutdown. A restart asked for is logged, not done.
using System;
using System.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        public static void Run(BootstrapperApplication application)
        {
            var command = new BootstrapperCommand(Environment.GetCommandLineArgs().Skip(1).ToArray(), AppContext.BaseDirectory);
            var engine = new Engine(application, command);

            application.OnCreate(new CreateEventArgs(engine, command));
            application.Run();
            application.OnDestroy(new DestroyEventArgs());

            var shutdown = new ShutdownEventArgs();
            application.OnShutdown(shutdown);

            if (shutdown.Action == BOOTSTRAPPER_SHUTDOWN_ACTION.BOOTSTRAPPER_SHUTDOWN_ACTION_RESTART)
            {
                engine.Log(LogLevel.Standard, "The application asked for a restart; this stand-in does not restart the machine.");
            }

            engine.Log(LogLevel.Standard, $"Exit code: {engine.ExitCode}");
        }
    }
}
