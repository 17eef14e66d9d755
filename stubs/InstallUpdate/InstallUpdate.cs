// Stand-in for the vendor's installer InstallUpdate.exe, an outside program. LiveUpdateHelper.MakeUpdates
// starts it in the program's folder (argument True from the sign-in update dialog, False from the main
// window) once an update is downloaded into Updates/. It does the installer's work: copies what the
// update put into Updates/ over the program's folder, less updateinfo.json, the downloaded zips and itself.
using System;
using System.IO;

static class InstallUpdate
{
    static void Main()
    {
        string app = Environment.CurrentDirectory, updates = Path.Combine(app, "Updates");
        foreach (string file in Directory.GetFiles(updates, "*", SearchOption.AllDirectories))
        {
            string name = file.Substring(updates.Length + 1), target = Path.Combine(app, name);
            if (name == "updateinfo.json" || name == "InstallUpdate.exe" || name.EndsWith(".zip")) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }
}
