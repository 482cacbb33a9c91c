/*
 * Gives one shared IDisposable whose Dispose does nothing, for callers that must return a
 * disposable but hold nothing.
 */
using System;

namespace EmbeddedUI.Services
{
    public static class Disposable
    {
        /// <summary>
        /// A disposable that does nothing.
        /// </summary>
        public static IDisposable Empty { get; } = new EmptyDisposable();

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
