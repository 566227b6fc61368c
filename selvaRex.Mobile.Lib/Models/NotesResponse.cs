/*
 * Positional record bundling a version, a truncate flag, Note updates and NoteKey deletions.
 */
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record NotesResponse(int Version, bool TruncateAndUpdate, IEnumerable<Note> UpdateItems, IEnumerable<NoteKey> DeleteItems);
