/*
 * Adds an Id and StudentId to Notice and can be built empty or from a notice DTO paired with its
 * category DTO; copying Unread goes through the change-notifying setter.
 */
using System;

namespace selvaRex.Mobile.Lib.Models
{
    public record NoticeModel : Notice
    {
        public Guid Id { get; init; }
        public Guid StudentId { get; set; }
        public NoticeModel() : base()
        {
        }
        public NoticeModel(NoticeDto m, NoticeCategoryDto c)
        {
            this.Id = m.Id;
            this.StudentId = m.StudentId;
            this.Code = m.Code;
            this.Date = m.Date;
            this.Category = new NoticeCategory(c);
            this.Content = m.Content;
            this.Unread = m.Unread;
        }
    }
}
