// A stand-in for Unity's Application, written for this project (not Unity's code), from how the project calls it.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The data folder: RENEWKNIFE_DATA when set, else ~/.renewknife.
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("RENEWKNIFE_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".renewknife");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit() => StandIn.Host.QuitRequested = true;
    }
}
