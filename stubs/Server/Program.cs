// Stand-in for the app's back-end: `dotnet run --project stubs/Server -- [port]` serves it until Ctrl+C.
using System;
using System.IO;
using Telneria.Server;

if (args.Length > 1 || (args.Length == 1 && !(int.TryParse(args[0], out var p) && p is > 0 and < 65536)))
{
    Console.Error.WriteLine("usage: Server [port]   (default " + ServerHost.DefaultPort + ")");
    return 2;
}

var port = args.Length == 1 ? int.Parse(args[0]) : ServerHost.DefaultPort;
ServerHandle server;
try
{
    server = await ServerHost.StartAsync(port);
}
catch (IOException e)
{
    Console.Error.WriteLine("Server: " + e.Message);
    return 1;
}
await using var _ = server;
Console.WriteLine("Server listening on " + server.BaseUrl);
await server.WaitForShutdownAsync();
return 0;
