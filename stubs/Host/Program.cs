// The program's start in place of the Android head: dotnet run --project stubs/Host -- [options]
//   --server <address>   the stand-in server (stubs/ApiServer) every app address points at
//   --test               test mode (the debug pages)
//   --mock               mock mode (the app's mock services)
//   --data <folder>      where the database, preferences and properties are kept
// Then one command a line; "help" lists them.
using System;
using System.IO;
using Host;

var options = new HostOptions();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--server": options.Server = args[++i]; break;
        case "--test": options.TestMode = true; break;
        case "--mock": options.MockMode = true; break;
        case "--data": options.DataFolder = Path.GetFullPath(args[++i]); break;
        default: Console.Error.WriteLine($"Unknown option {args[i]}"); return 1;
    }
}

// The app keeps its database in the platform's application data folder.
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(options.DataFolder, ".config")).FullName);

var host = new HeadlessHost(options);
host.Start();
Console.WriteLine(host.Show());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine(host.Execute(line));
}
return 0;
