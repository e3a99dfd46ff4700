using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaLix.Tests
{
    /// <summary>
    /// Each test gets a fresh temporary folder as the user's ApplicationData (Mono reads it from
    /// XDG_CONFIG_HOME) and a fresh start-up store in it.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string root = Path.Combine(Path.GetTempPath(), "norvalix-test-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            NorvaLixConfig.CURRENT_CAMPAIGN_DATA = "";
            NorvaLixConfig.player = null;
            NorvaLixConfig.initialApplication();
        }

        protected static long Scalar(string sql)
        {
            using (var db = new SQLiteConnection("Data Source=" + NorvaLixConfig.LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB))
            {
                db.Open();
                using (var command = new SQLiteCommand(sql, db))
                    return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public virtual void Dispose()
        {
            Directory.Delete(root, true);
        }
    }
}
