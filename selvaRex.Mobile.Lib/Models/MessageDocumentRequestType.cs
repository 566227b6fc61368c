/*
 * Positional record: numeric code, its label and a student-required flag.
 */
namespace selvaRex.Mobile.Lib.Models;

public record MessageDocumentRequestType
(
    int Code,

    Language Label,

    bool StudentRequired
);
