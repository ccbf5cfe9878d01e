using System;
using System.IO;
using Xunit;

// The tests share Settings.Default and its file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoClicker.Tests
{
    /// <summary>
    /// Points LocalApplicationData (XDG_DATA_HOME under Mono) at a new temporary folder, so that no
    /// test touches the user's ac.config.
    /// </summary>
    static class TempDataHome
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ac-tests-" + Guid.NewGuid().ToString("N"));

        public static void Use()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }
    }
}
