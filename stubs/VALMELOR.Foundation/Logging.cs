// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

namespace VALMELOR.Foundation.Logging
{
    /// <summary>
    /// A minimal log: errors go to standard error, debug messages to
    /// <see cref="System.Diagnostics.Debug"/>.
    /// </summary>
    public static class Log
    {
        /// <summary>Writes an exception to standard error.</summary>
        public static void e(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }

        /// <summary>Writes a debug message to <see cref="System.Diagnostics.Debug"/>.</summary>
        public static void d(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
