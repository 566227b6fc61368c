using System;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class representing an Absence.
    /// </summary>
    public record Absence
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
        /// Gets a boolean value if the absence is justified.
        /// </summary>
        public bool Justified { get; init; }

        /// <summary>
        /// Gets the comment.
        /// </summary>
        public string Comment { get; init; }

        /// <summary>
        /// Settable, unlike the init-only members, so an absence can be marked read after loading.
        /// Because Absence is a record, Unread is part of equality and the hash code. Flipping it
        /// makes the instance unequal to an otherwise identical copy and can strand it inside a
        /// hash set or dictionary.
        /// </summary>
        public bool Unread { get; set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Gets the absence from a byte array.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <returns>The absence.</returns>
        public static Absence Get(byte[] data) =>
            JsonConvert.DeserializeObject<Absence>(System.Text.Encoding.UTF8.GetString(data));

        #endregion Public methods
    }
}
