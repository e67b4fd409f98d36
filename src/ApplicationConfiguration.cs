namespace Odometer
{
    /// <summary>
    ///  What the Windows Forms generator writes for .NET 6 and later, for net48.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
