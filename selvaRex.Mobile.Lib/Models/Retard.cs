using System;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class representing an Retard.
    /// </summary>
    public record Retard
    {
        #region Public properties

        /// <summary>
        /// Gets the code.
        /// </summary>
        public long Code { get; init; }

        /// <summary>
        /// Gets the year.
        /// </summary>
        public string Year { get; init; }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        public DateTime StartDate { get; init; }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        public DateTime EndDate { get; init; }

        /// <summary>
        /// Gets the course.
        /// </summary>
        public string Course { get; init; }

        /// <summary>
        /// Gets the teacher.
        /// </summary>
        public string Teacher { get; init; }

        /// <summary>
        /// Gets a number of minutes.
        /// </summary>
        public int Minutes { get; init; }
        /// <summary>
        /// Settable so a late arrival can be marked read after loading. Record equality and
        /// GetHashCode include Unread, so changing it while the instance is stored as a dictionary
        /// key or in a set makes it unreachable by lookup. RetardModel equality adds Id on top.
        /// </summary>
        public bool Unread { get; set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Gets the Retard from a byte array.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <returns>The Retard.</returns>
        public static Retard Get(byte[] data) =>
            JsonConvert.DeserializeObject<Retard>(System.Text.Encoding.UTF8.GetString(data));

        #endregion Public methods
    }
}
