using System;
using UnityEngine;

/// <summary>
/// The start: boots the host, then reads one command a line from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.Boot();
        Console.WriteLine("Game started. " + Host.Help);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
            {
                break;
            }
            Console.WriteLine(Host.Execute(line));
        }
    }
}
