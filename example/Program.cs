// Plays the Dalamud host's part: loads NoBodyPull from beside this program, with its settings in
// NoBodyPull.json in the current folder, and drives it from the lines typed on standard input.
using System;
using System.IO;
using NoBodyPull.Example;

using var host = new Host(typeof(NoBodyPull.NoBodyPull).Assembly.Location, Path.GetFullPath("NoBodyPull.json"));
string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    host.Run(line);
