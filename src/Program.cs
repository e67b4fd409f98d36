namespace Odometer
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // Runs the message loop on this thread; the form connects on construction when
            // auto-connect was saved, so startup can already open a socket.
            Application.Run(new Form1());
        }
    }
}
