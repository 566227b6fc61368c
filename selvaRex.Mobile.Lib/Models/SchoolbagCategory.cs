
/*
 * Immutable record holding a schoolbag category's integer code and name, created empty or copied
 * from a SchoolbagCategoryDto.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record SchoolbagCategory
    {

        public int Code { get; init; }

        public string Name { get; init; }

        public SchoolbagCategory() { }

        public SchoolbagCategory(SchoolbagCategoryDto m)
        {
            Code = m.Code;
            Name = m.Name;
        }
    }

}
