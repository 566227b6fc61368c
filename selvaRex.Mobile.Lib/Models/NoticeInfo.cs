/*
 * Builds notice models from transfer objects. NoticeInfo copies a NoticeDto's fields and wraps a
 * NoticeCategoryDto in a NoticeCategory, whose constructor fills in defaults when the category
 * data is missing. NoticeInfo extends Notice, prints its own members after the base ones, and
 * exposes the category's code and color as read-only projections. NoticeKey pairs a student id
 * with a notice code, and record value equality compares both.
 */
using System;
using System.Text;

namespace selvaRex.Mobile.Lib.Models
{
    public record NoticeInfo : Notice
	{
		public Guid Id { get; init; }
        public Guid StudentId { get; set; }
        /// <summary>
        /// Both read through Category on each access, so they need it to be non-null. The DTO
        /// constructor guarantees that by always creating a NoticeCategory.
        /// </summary>
        public string CategoryCode => Category.Code.ToString();
        public string Color => Category.Color;

        public NoticeInfo()
        {
            
        }

        /// <summary>
        /// Copies the DTO's fields one by one. A null c still produces a category, filled with the
        /// defaults from NoticeCategory's constructor.
        /// </summary>
        public NoticeInfo(NoticeDto m, NoticeCategoryDto c)
        {
            Id = m.Id;
            StudentId = m.StudentId;
            Code = m.Code;
            Date = m.Date;
            Category = new NoticeCategory(c);
            Content = m.Content;
            Unread = m.Unread;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("NoticeInfo");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // Prints the base record's members first and adds the ", " separator only when the
            // base reports that it printed something.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Id = ");
            builder.Append(Id.ToString());
            builder.Append(", StudentId = ");
            builder.Append(StudentId.ToString());
            builder.Append(", CategoryCode = ");
            builder.Append(CategoryCode);
            builder.Append(", Color = ");
            builder.Append(Color);
            return true;
        }
    }

    /// <summary>
    /// Value equality on StudentId and Code makes two keys built separately with the same pair
    /// equal, with equal hash codes.
    /// </summary>
    public record NoticeKey
    {
        public Guid StudentId { get; init; }
        public int Code { get; init; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("NoticeKey");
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
            builder.Append("StudentId = ");
            builder.Append(StudentId.ToString());
            builder.Append(", Code = ");
            builder.Append(Code.ToString());
            return true;
        }
    }

    public record NoticeCategory
    {
        public int Code { get; init; }
        public Language Name { get; init; }
        public string Color { get; init; }

        public NoticeCategory() { }

        public NoticeCategory(NoticeCategoryDto m)
        {
            // Each member falls back on its own. A null m gives Code 0, an empty Language and the
            // color "#000", and a non-null m with a null Name or Color replaces just that member.
            Code = m?.Code ?? 0;
            Name = m?.Name ?? new Language();
            Color = m?.Color ?? "#000";
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("NoticeCategory");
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
            builder.Append(", Name = ");
            builder.Append(Name);
            builder.Append(", Color = ");
            builder.Append(Color);
            return true;
        }
    }
}
