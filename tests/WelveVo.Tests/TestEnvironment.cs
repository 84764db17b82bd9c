using System;
using System.IO;
using WelveVo;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests
{
    /// <summary>
    /// The app keeps one SQLite connection and one preferences file per process, so every test
    /// shares one temp data folder and runs in one collection, one after another.
    /// </summary>
    public static class TestEnvironment
    {
        static readonly object sync = new object();
        static string dataFolder;

        public static string DataFolder
        {
            get
            {
                lock (sync)
                {
                    if (dataFolder == null)
                    {
                        dataFolder = Path.Combine(Path.GetTempPath(), "welvevo-tests-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(dataFolder);
                        FileSystem.AppDataDirectory = dataFolder;
                        Config.QUAREVIK_DB_PATH = Path.Combine(dataFolder, "welvevo.db3");
                    }
                    return dataFolder;
                }
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection
    {
    }
}
