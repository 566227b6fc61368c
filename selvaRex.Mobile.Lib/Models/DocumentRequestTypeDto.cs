/*
 * Flattens a document request type message into one row of the SQLite table Document_Request_Type,
 * keyed by its Code, with one label column per language and the StudentRequired flag copied
 * unchanged.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Document_Request_Type")]
    public record DocumentRequestTypeDto
    {
        [PrimaryKey]
        public required int Code { get; init; }
        public required string Label_Fr { get; init; }
        public required string Label_Ar { get; init; }
        public required string Label_En { get; init; }
        public required string Label_Sp { get; init; }
        public required bool StudentRequired { get; init; }
        /// <summary>
        /// SetsRequiredMembers allows an empty instance with no initializer; its label strings stay
        /// null until assigned.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public DocumentRequestTypeDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public DocumentRequestTypeDto(MessageDocumentRequestType m)
        {
            // All six values are read from m, including the four from m.Label, before any property
            // is set; a null Label throws here.
            var (_code, _label_Fr, _label_Ar, _label_En, _label_Sp, _StudentRequired) =
                (m.Code, m.Label.French, m.Label.Arabic, m.Label.English, m.Label.Spanish, m.StudentRequired);

            Code = _code;
            Label_Fr = _label_Fr;
            Label_Ar = _label_Ar;
            Label_En = _label_En;
            Label_Sp = _label_Sp;
            StudentRequired = _StudentRequired;
        }
    }
}
