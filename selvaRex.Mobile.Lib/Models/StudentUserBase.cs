using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

    #region StudentUserBase
    /// <summary>
    /// Record equality compares Photo and ExtraData by reference, so two students with equal
    /// content but separate arrays or lists are not equal. Use Id when the same student must be
    /// matched across separate loads.
    /// </summary>
    public record StudentUserBase(
        /// <summary>
        /// Returns unique code associated to this Student
        /// </summary>
        Guid Id,

        /// <summary>
        /// The First Name of this Student
        /// </summary>
        string FirstName,

        /// <summary>
        /// The Last Name of this Student
        /// </summary>
        string LastName,

        /// <summary>
        /// The First Name Translate to Arabic of this Student
        /// </summary>
        string ArabicFirstName,

        /// <summary>
        /// The Last Name Translate to Arabic of this Student
        /// </summary>
        string ArabicLastName,

        /// <summary>
        /// The Birth Date of this Student
        /// </summary>
        DateTime? BirthDate,

        /// <summary>
        /// The Matricule of this Student
        /// </summary>
        long Matricule,

        /// <summary>
        /// The MassarCode of this Student
        /// </summary>
        string MassarCode,

        /// <summary>
        /// The Class where this Student is studying
        /// </summary>
        string Classe,

        /// <summary>
        /// The Student Image
        /// </summary>
        byte[] Photo,

        /// <summary>
        /// Level of the classe where this Student is studying
        /// </summary>
        Niveau Niveau,

        /// <summary>
        /// Extra Data accosiated to this Student
        /// </summary>
        IEnumerable<ExtraData> ExtraData);
    #endregion
