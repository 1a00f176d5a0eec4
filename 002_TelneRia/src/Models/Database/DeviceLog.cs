using System;
using SQLite;

namespace Telneria.Models.Database
{
    /// <summary>
    /// When the log of a device was last downloaded over BLE and posted to the server; one row per device.
    /// </summary>
    [Table("DeviceLog")]
    public class DeviceLog
    {
        public DeviceLog()
        {
        }

        public DeviceLog(DateTime sentDate, int idDevice)
        {
            SentDate = sentDate;
            IdDevice = idDevice;
        }

        [PrimaryKey]
        public int IdDevice { get; set; }

        public DateTime SentDate { get; set; }

        /// <summary>
        /// A log is downloaded again only when the last one was posted more than an hour ago.
        /// </summary>
        public bool WasSentMoreThanOneHourAgo()
        {
            return DateTime.Now - SentDate > TimeSpan.FromHours(1);
        }
    }
}
