// Stand-in for the cloud services Seltevik.Online talks to: runs the in-memory server until stopped.
// Usage: SeltevikCloud <user> <password> <app> [port]
var server = new SeltevikCloud.CloudServer(args[0], args[1], args[2]);
await server.StartAsync(args.Length > 3 ? int.Parse(args[3]) : 5080);
Console.WriteLine("Listening on " + server.Url);
await server.WaitForShutdownAsync();
