using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace Telneria.Models.Database
{
    /// <summary>
    /// The app's local SQLite database (App.Database). Each area adds its tables and queries in a
    /// partial file beside this one; this part holds the device-log timestamps.
    /// </summary>
    public partial class AppDatabase
    {
        public const string FileName = "telneria.db3";

        private readonly SQLiteAsyncConnection _connection;

        public AppDatabase(string path)
        {
            _connection = new SQLiteAsyncConnection(path);
            _connection.CreateTableAsync<DeviceLog>().Wait();
        }

        /// <summary>
        /// The database file in the app's local data folder.
        /// </summary>
        /// <summary>In the app's data folder.</summary>
        public static string DefaultPath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, FileName);

        public SQLiteAsyncConnection Connection => _connection;

        /// <summary>
        /// The last log posted for the device, or null when none was.
        /// </summary>
        public async Task<DeviceLog> GetDeviceLog(int idDevice)
        {
            return await _connection.Table<DeviceLog>().Where(l => l.IdDevice == idDevice).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Stores (or replaces) the time the device's log was posted.
        /// </summary>
        public async Task<int> SaveDeviceLog(DeviceLog log)
        {
            return await _connection.InsertOrReplaceAsync(log);
        }
    }
}
