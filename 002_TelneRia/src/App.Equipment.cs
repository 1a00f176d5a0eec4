/*
 * Gives the app a single local database. It is created on the first read of Database, and every
 * later caller shares it.
 */
using Telneria.Models.Database;

namespace Telneria
{
    public partial class App
    {
        private static AppDatabase _database;
        private static readonly object DatabaseLock = new object();

        /// <summary>
        /// The local database, opened on first use.
        /// </summary>
        public static AppDatabase Database
        {
            get
            {
                // The lock makes concurrent first reads create only one AppDatabase. Without it,
                // two threads could each open their own.
                lock (DatabaseLock)
                {
                    if (_database == null)
                    {
                        _database = new AppDatabase(AppDatabase.DefaultPath);
                    }

                    return _database;
                }
            }
        }
    }
}
