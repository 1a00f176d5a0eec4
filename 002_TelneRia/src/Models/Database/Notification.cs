/*
 * A received push notification stored as a sqlite-net row; the [Ignore] properties are computed
 * for display and never stored, and a row with an AlarmGuid shows as a white, clickable frame.
 */
using System;
using System.Globalization;
using SQLite;
using Xamarin.Forms;

namespace Telneria.Models.Database
{
    /// <summary>
    /// A push notification the phone received, kept for the notification centre; one about an
    /// alarm opens that alarm.
    /// </summary>
    [Table("Notification")]
    public class Notification
    {
        /// <summary>
        /// SQLite assigns the Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Username { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime ReceivedOn { get; set; }
        public string AlarmGuid { get; set; }
        public string LocationGuid { get; set; }
        public string EquipmentGuid { get; set; }

        /// <summary>
        /// ToLocalTime treats an Unspecified ReceivedOn as UTC, and "g" gives the current culture's
        /// short date plus short time.
        /// </summary>
        [Ignore]
        public string ReceivedAt => ReceivedOn.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

        [Ignore]
        public bool HasTitle => !string.IsNullOrEmpty(Title);

        /// <summary>
        /// Only a null AlarmGuid makes the row not clickable; an empty one still counts as
        /// clickable.
        /// </summary>
        [Ignore]
        public bool IsClickable => AlarmGuid != null;

        [Ignore]
        public Color FrameColor => IsClickable ? Color.White : Color.WhiteSmoke;
    }
}
