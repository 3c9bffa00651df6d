// Starts the sensors' stand-in on its own (UDP port 59999).
using Stubs;

using var stub = new SensorStub();
Console.WriteLine("Stand-in running; press Enter to stop.");
Console.ReadLine();
