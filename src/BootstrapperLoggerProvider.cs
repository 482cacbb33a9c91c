/*
 * Sends Microsoft.Extensions.Logging output into the bootstrapper engine's log. The provider keeps
 * one engine and passes it to each logger it creates, along with the category name. Each logger
 * drops empty messages, adds a timestamp, the level and any exception text, puts the category in
 * front, maps the level to the engine's coarser scale and writes to the engine. It also copies the
 * line to the console when an engine variable asks for that.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using WixToolset.BootstrapperApplicationApi;
using EmbeddedUI.Services;

namespace EmbeddedUI
{
	/// <summary>
	/// Provides a <see cref="BootstrapperLoggerProvider"/> that redirects log messages to the <see cref="IEngine"/>.
	/// </summary>
	[ExcludeFromCodeCoverage]
	[ProviderAlias("BootstrapperLogger")]
	internal sealed class BootstrapperLoggerProvider : ILoggerProvider
	{
		private readonly IEngine _engine;

		/// <summary>
		/// Creates new instance of <see cref="BootstrapperLoggerProvider"/>.
		/// </summary>
		/// <param name="engine">The <see cref="IEngine"/> to log messages to.</param>
		public BootstrapperLoggerProvider(IEngine engine)
		{
			// The engine is stored without a check; with a null engine, every logger made here
			// reports itself disabled and drops all messages.
			_engine = engine;
		}

		/// <summary> Creates a new <see cref="ILogger" /> instance. </summary>
		public ILogger CreateLogger(string categoryName)
		{
			return new EngineLogger(_engine, categoryName);
		}

		/// <summary> Disposes the provider. </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Provides logging services to the <see cref="IEngine"/>.
		/// </summary>
		[ExcludeFromCodeCoverage]
		internal sealed class EngineLogger : ILogger
		{
			private readonly IEngine _engine;
			private readonly string _name;

			public EngineLogger(IEngine engine, string name)
			{
				_engine = engine;
				_name = name;
			}

			public IDisposable BeginScope<TState>(TState state)
			{
				// Scope state is discarded, so scopes never appear in the log text.
				return Disposable.Empty;
			}

			public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
			{
				// Any level other than None counts as enabled; there is no per-level filtering
				// here.
				return _engine != null && logLevel != Microsoft.Extensions.Logging.LogLevel.None;
			}

			public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
			{
				if (!IsEnabled(logLevel))
				{
					return;
				}

				// The formatter is checked only after the enabled test, so a disabled call with a
				// null formatter returns quietly.
				ThrowHelper.ThrowIfNull(formatter, nameof(formatter));

				string message = formatter(state, exception);

				// Empty formatted text is dropped even when an exception was passed.
				if (string.IsNullOrEmpty(message))
				{
					return;
				}

				message = $"({DateTime.Now:HH:mm:ss:fff}) {logLevel}: {message}";

				if (exception != null)
				{
					message += $"{Environment.NewLine}{Environment.NewLine}{exception}";
				}

				// Adding the category last puts it before the timestamp, e.g. "App (14:03:07:250)
				// Warning: text".
				if (!string.IsNullOrEmpty(_name))
				{
					message = _name + " " + message;
				}

				// Information and Warning both map to Standard, and Error and Critical both map to
				// Error.
				var logLevelEngine = default(WixToolset.BootstrapperApplicationApi.LogLevel);
				switch (logLevel)
				{
					case Microsoft.Extensions.Logging.LogLevel.Trace:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Verbose;
						break;
					case Microsoft.Extensions.Logging.LogLevel.Debug:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Debug;
						break;
					case Microsoft.Extensions.Logging.LogLevel.Information:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Standard;
						break;
					case Microsoft.Extensions.Logging.LogLevel.Warning:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Standard;
						break;
					case Microsoft.Extensions.Logging.LogLevel.Error:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Error;
						break;
					case Microsoft.Extensions.Logging.LogLevel.Critical:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.Error;
						break;
					case Microsoft.Extensions.Logging.LogLevel.None:
						logLevelEngine = WixToolset.BootstrapperApplicationApi.LogLevel.None;
						break;
				}

				_engine.Log(logLevelEngine, message);

				// The console copy needs the variable to exist and to equal exactly "1".
				if (_engine.ContainsVariable("LOGTOCONSOLE") && _engine.GetVariableString("LOGTOCONSOLE") == "1")
				{
					Console.WriteLine(message);
				}
			}
		}
	}
}
