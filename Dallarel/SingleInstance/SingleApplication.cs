using System.Reflection;
using System.Threading;

namespace SingleInstance
{
    /// <summary>
    /// Lets one instance of the program run at a time.
    /// </summary>
    public static class SingleApplication
    {
        private static Mutex mutex;

        /// <summary>
        /// True for the first instance, which holds a named mutex while it runs; false when another
        /// instance holds it.
        /// </summary>
        public static bool Run()
        {
            bool first;
            mutex = new Mutex(true, "Vellanex." + Assembly.GetEntryAssembly().GetName().Name, out first);
            return first;
        }
    }
}
