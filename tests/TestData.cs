using System;
using System.IO;
using FavCommonData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norvevo.Tests
{
    /// <summary>
    /// Points the program's data folder at a fresh temporary folder, once for the whole run, so
    /// no test touches the user's own data. It ends with a backslash, as the paths SystemData builds do.
    /// </summary>
    public static class TestData
    {
        public static readonly string Root = Init();

        private static string Init()
        {
            string root = Path.Combine(Path.GetTempPath(), "norvevo-tests-" + Guid.NewGuid().ToString("N")) + "\\";
            Directory.CreateDirectory(root);
            SystemData.ApplicationDataPath = root;
            return root;
        }
    }
}
