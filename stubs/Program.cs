// Starts a stand-in on its own: with no arguments the sensors (UDP port 59999),
// with `cloud URL USER PASSWORD` the cloud service for that account.
using Stubs;

using IDisposable stub = args.FirstOrDefault() == "cloud" ? new CloudStub(args[1], args[2], args[3]) : new SensorStub();
Console.WriteLine("Stand-in running; press Enter to stop.");
Console.ReadLine();
