using System;
using System.IO;

/// <summary>
/// Console output for the dedicated server: Console writes go straight to standard output.
/// </summary>
public static class ConsoleWriter
{
    public static void Open()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
