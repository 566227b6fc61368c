/*
 * Defines SQLite rows for grade lookup lists. Periods, exams and controls each copy Code and Label
 * from a NoteParamItem into their own table. Subjects also copy Parent and use Code as primary
 * key. MatiereNotesDto has no table attribute and groups a year with int period, exam and subject
 * values.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Note_Periode")]
public record NotePeriodeDto : NoteParamItem
{
    public NotePeriodeDto() { }
    /// <summary>
    /// Chains to the empty constructor and then copies only Code and Label.
    /// </summary>
    public NotePeriodeDto(NoteParamItem m) : this()
    {
        Code = m.Code;
        Label = m.Label;
    }
}

[Table("Note_Examen")]
public record NoteExamenDto : NoteParamItem
{
    public NoteExamenDto() { }
    public NoteExamenDto(NoteParamItem m) : this()
    {
        Code = m.Code;
        Label = m.Label;
    }
}

[Table("Note_Controle")]
public record NoteControleDto : NoteParamItem
{
    public NoteControleDto() { }
    public NoteControleDto(NoteParamItem m) : this()
    {
        Code = m.Code;
        Label = m.Label;
    }
}

[Table("Note_Matiere")]
public record NoteMatiereDto
{
    [PrimaryKey]
    public int Code { get; init; }
    public string Label { get; init; }
    public string? Parent { get; set; }
    public NoteMatiereDto() { }
    public NoteMatiereDto(NoteMatiereParamItem m) : this()
    {
        Code = m.Code;
        Label = m.Label;
        Parent = m.Parent;
    }
}
public record MatiereNotesDto
{
    public string Year { get; init; }
    public int Periode { get; init; }
    public int Examen { get; init; }
    public int Matiere { get; init; }
}
