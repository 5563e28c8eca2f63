namespace Galvavio.Ultrascale
{
    /// <summary>
    /// Specifies log level.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Each level also logs everything the lower levels log.
        /// </summary>
        None = 0,				// Turns off logging
        Errors = 1,				// Logs important errors only
        ErrorsAndWarnings = 2,	// Logs errors and warnings
        AllExceptTrace = 3,		// Logs errors and warnings and info events
        All = 4					// Logs all events, including tracing
    }

    /// <summary>
    /// Stores the Ultrascale engine settings.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// One static instance is shared by every engine in the process.
        /// </summary>
        public static LogSettings Log 
        { 
            get { return Settings.log; } 
        }

        private static string licenseKey;

        /// <summary>
        /// Logger settings.
        /// </summary>
        private static LogSettings log = new LogSettings();
    }

}
