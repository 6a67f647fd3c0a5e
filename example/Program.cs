// Host's part: reads one command a line from standard input and prints what it shows.
using System;
using System.Text;

Console.OutputEncoding = Encoding.UTF8;
Host.Start(args.Length > 0 ? args[0] : "Starting Screen");
string line;
while (Host.Running && (line = Console.ReadLine()) != null)
{
    Console.Write(Host.Execute(line));
}
