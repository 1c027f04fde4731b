// Stand-in for the UniVersionManager plug-in (reads the installed app's version): the installed version is the start
// program's assembly version, "major.minor.build".
using System;
using System.Reflection;

public static class UniVersionManager
{
    public static string GetVersion()
    {
        Version v = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
        return v.Major + "." + v.Minor + "." + Math.Max(v.Build, 0);
    }

    // True when version is higher than the installed one (dotted numbers; missing parts count as 0).
    public static bool IsNewVersion(string version)
    {
        int[] given = Parts(version), installed = Parts(GetVersion());
        if (given == null) return false;
        for (int i = 0; i < Math.Max(given.Length, installed.Length); i++)
        {
            int a = i < given.Length ? given[i] : 0, b = i < installed.Length ? installed[i] : 0;
            if (a != b) return a > b;
        }
        return false;
    }

    static int[] Parts(string version)
    {
        string[] parts = (version ?? "").Trim().Split('.');
        var numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!int.TryParse(parts[i], out numbers[i])) return null;
        return numbers;
    }
}
