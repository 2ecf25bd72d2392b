// STAND-IN: starts the ClassroomServer stand-in of the classroom back end for local runs (not the real service).
// dotnet run --project stubs/ClassroomServer [-- PORT]   (default 5080; 127.0.0.1 only)

using ClassControl.Stubs;

var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
await using var server = await ClassroomServer.StartAsync(port);
Console.WriteLine($"ClassroomServer stand-in on {server.BaseUrl}; point the app at it with CLASSCONTROL_SERVER_URL={server.BaseUrl}. Ctrl+C stops it.");
await server.WaitForShutdownAsync();
