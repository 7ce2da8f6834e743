// The start: reads the options, sets the data folder, builds the scene and plays the input script.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    const string Usage = "usage: StagePlanner [--data DIR] [SCRIPT]\n  --data DIR  the data folder (projects, library, preferences); default ~/.stageplanner\n  SCRIPT      the input script; standard input if left out";

    public static int Main(string[] args)
    {
        string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stageplanner");
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            // A trailing --data with no folder after it falls through to the dash test and ends
            // with usage and exit code 2.
            if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
            else if (args[i] == "-h" || args[i] == "--help") { Console.WriteLine(Usage); return 0; }
            else if (args[i].StartsWith("-") && args[i] != "-") { Console.Error.WriteLine(Usage); return 2; }
            else if (script == null) script = args[i];
            else { Console.Error.WriteLine(Usage); return 2; }
        }
        if (script != null && script != "-" && !File.Exists(script))
        {
            Console.Error.WriteLine("no such script: " + script);
            return 2;
        }

        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);
        // Set before FileIO.PreInit and Scene.Build, which both need the data folder.
        Application.persistentDataPath = dataDir;
        FileIO.PreInit();
        Scene.Build();
        PlayerLoop.Frame();   // the first frame is on screen before any input comes

        // A script of "-" also reads standard input.
        using (TextReader input = script == null || script == "-" ? Console.In : new StreamReader(script))
            new InputScript(input).Run();
        return 0;
    }
}
