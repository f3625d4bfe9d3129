// The start: reads commands from standard input, one a line, and prints the status after each.
using System;

Host.Start();
Console.WriteLine(Host.Status());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) continue;
    if (!Host.Run(line.Trim())) Console.WriteLine("commands: t | 1..5 | fire1 S | fire2 | wait S | reset | enemy X Y Z [air] [puppet]");
    Console.WriteLine(Host.Status());
}
Host.Stop();
