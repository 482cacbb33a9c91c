/*
 * Throws ArgumentNullException naming the given parameter when the value is null, and otherwise
 * returns.
 */
using System;

namespace EmbeddedUI.Services
{
    public static class ThrowHelper
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
