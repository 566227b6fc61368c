using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Holds one entry read from JSON. Every member except Unread is init-only, so changing a value
    /// means making a copy with a with-expression, while Unread can be changed in place.
    /// </summary>
    public record Note
    {
        public string Year { get; init; }
        public NoteParamItem Periode { get; init; }
        public NoteParamItem Examen { get; init; }
        public NoteParamItem Controle { get; init; }
        public NoteMatiereParamItem Matiere { get; init; }
        public int? ControleOrder { get; init; }
        public decimal? Value { get; init; }
        public string Appreciation { get; init; }
        /// <summary>
        /// Record equality and the hash code include Unread, so toggling it on an instance already
        /// stored in a hash set or used as a dictionary key changes how it matches.
        /// </summary>
        public bool Unread { get; set; }

        /// <summary>
        /// Decodes the bytes as UTF-8 and then deserializes a JSON array. A null array throws from
        /// GetString, and a JSON null literal yields a null sequence rather than an empty one.
        /// </summary>
        public static IEnumerable<Note> Get(byte[] data)
        {
            return JsonConvert.DeserializeObject<IEnumerable<Note>>(Encoding.UTF8.GetString(data));
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Note");
            builder.Append(" { ");
            // PrintMembers here always returns true, so a space always comes before the closing
            // brace, giving "Note { Year = ..., Unread = False }".
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack when
            // printing nested members recurses too deeply.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Year = ");
            builder.Append(Year);
            builder.Append(", Periode = ");
            // Appending an object calls its ToString, which for NoteParamItem is the Label alone.
            // A null member appends nothing.
            builder.Append(Periode);
            builder.Append(", Examen = ");
            builder.Append(Examen);
            builder.Append(", Controle = ");
            builder.Append(Controle);
            builder.Append(", Matiere = ");
            builder.Append(Matiere);
            builder.Append(", ControleOrder = ");
            // A nullable with no value prints as an empty string, so a missing order shows as
            // "ControleOrder = ,".
            builder.Append(ControleOrder.ToString());
            builder.Append(", Value = ");
            builder.Append(Value.ToString());
            builder.Append(", Appreciation = ");
            builder.Append(Appreciation);
            builder.Append(", Unread = ");
            builder.Append(Unread.ToString());
            return true;
        }
    }

    /// <summary>
    /// Code is marked as the SQLite primary key. Record equality compares both Code and Label; use
    /// NoteParamItemComparer to match items on Code alone.
    /// </summary>
    public record NoteParamItem
    {
        [SQLite.PrimaryKey]
        public int Code { get; init; }
        public string Label { get; init; }

        public NoteParamItem() { }

        public NoteParamItem(int code, string label)
        {
            Code = code;
            Label = label;
        }

        /// <summary>
        /// Yields only Label, so an item with Label "T1" prints as T1 inside Note's output.
        /// </summary>
        public override string ToString() => Label;

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Code = ");
            builder.Append(Code.ToString());
            builder.Append(", Label = ");
            builder.Append(Label);
            return true;
        }
    }

    public record NoteMatiereParamItem
    {
        public int Code { get; init; }
        public string Label { get; init; }
        /// <summary>
        /// Unlike Code and Label, Parent may be null and can be reassigned after construction,
        /// which changes record equality and the hash code.
        /// </summary>
        public string? Parent { get; set; }

        public NoteMatiereParamItem() { }
        public NoteMatiereParamItem(int code, string label, string parent)
        {
            Code = code;
            Label = label;
            Parent = parent;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("NoteMatiereParamItem");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Code = ");
            builder.Append(Code.ToString());
            builder.Append(", Label = ");
            builder.Append(Label);
            builder.Append(", Parent = ");
            builder.Append(Parent);
            return true;
        }
    }

    /// <summary>
    /// Matches items on Code only, so two items with the same Code but different Labels count as
    /// equal, for example in Distinct or GroupBy.
    /// </summary>
    public class NoteParamItemComparer : IEqualityComparer<NoteParamItem>
    {
        bool IEqualityComparer<NoteParamItem>.Equals(NoteParamItem? x, NoteParamItem? y)
        {
            // Two nulls are equal, and a null never equals a non-null item.
            if (x is null || y is null)
                return ReferenceEquals(x, y);

            return x.Code == y.Code;
        }

        int IEqualityComparer<NoteParamItem>.GetHashCode(NoteParamItem? obj)
        {
            if (obj == null)
                return 0;

            // Hashing on Code alone keeps the hash consistent with Equals. A null item hashes to
            // 0.
            return obj.Code.GetHashCode();
        }
    }

    /// <summary>
    /// Each positional parameter becomes an init-only property, and value equality covers all four.
    /// </summary>
    public record NoteControle(string Matière, string Controle, decimal? Note, string Appreciation);
}
