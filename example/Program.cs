/*
 * The start: builds the scene (start option "priority" switches cameras via priority), then reads
 * one command a line from standard input, runs it and prints the screen.
 */
using System;
using System.Linq;

var game = new Game(args.Contains("priority"));
Console.WriteLine(game.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) { continue; }

    Console.WriteLine("> " + line);
    try
    {
        game.Run(line);
    }
    catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is System.Collections.Generic.KeyNotFoundException)
    {
        Console.WriteLine("(cannot run \"" + line + "\": " + exception.Message + ")");
    }
    Console.WriteLine(game.Screen());
}
