
/*
 * Immutable record pairing an integer code with a Language name, created empty or copied from a
 * PeriodeDto.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record Periode
    {

        public int Code { get; init; }

        public Language Name { get; init; }

        public Periode() { }

        public Periode(PeriodeDto m)
        {
            Code = m.Code;
            Name = m.Name;
        }
    }

}
