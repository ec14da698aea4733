// Starts the GarvaRel server stand-in: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
namespace GarvaRel.Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInServer.Build(args).Run();
        }
    }
}
