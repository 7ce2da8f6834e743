// Starts the program as the README does, on a temporary data folder, with an input script,
// and hands back what it printed.
using System;
using System.Diagnostics;
using System.IO;

public static class Planner
{
    public static string NewDataFolder()
    {
        string d = Path.Combine(Path.GetTempPath(), "stageplanner-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    public static string Run(string data, params string[] script) => RunIn(null, data, script);

    // Runs under the given locale (e.g. "de_DE.UTF-8", which writes 0,25 for 0.25); null keeps this machine's.
    public static string RunIn(string locale, string data, params string[] script)
    {
        string file = Path.Combine(data, "script-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, script);
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "StagePlanner.dll"));
        psi.ArgumentList.Add("--data");
        psi.ArgumentList.Add(data);
        psi.ArgumentList.Add(file);
        if (locale != null) psi.Environment["LC_ALL"] = psi.Environment["LANG"] = locale;
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(180000)) p.Kill(true);
            return output + err.Result;
        }
    }
}
