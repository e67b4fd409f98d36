// Starts the stand-in for the game's InSim host: LfsHost.exe [port], then a packet a line on standard input.
namespace LfsHost;

static class Program
{
    static void Main(string[] args)
    {
        var host = new Host(args.Length > 0 ? int.Parse(args[0]) : 30001);
        System.Console.WriteLine("Listening on 127.0.0.1:" + host.Port);
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            host.Command(line);
        }
    }
}
