/*
 * Bundles one instance of each repository into a single object. Every instance is passed in
 * through the constructor and exposed as a readonly field, so callers can reach any repository
 * through this one value without building it themselves.
 */
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile.Lib.Repositories
{
    public class RepositoriesFactory
    {
        /// <summary>
        /// Each argument is assigned to its field exactly as passed, without null checks, so a null
        /// argument leaves that field null. The fields are readonly, so the set of repositories
        /// cannot change after construction.
        /// </summary>
        public RepositoriesFactory(ParamsRepository @params, SubscriptionsRepository subscriptions, LinksRepository links, CircularRepository circular, InvoicesRepository invoices, AttendanceRepository attendances, NoticeRepository notices, NoteRepository notes, TranscriptRepository transcripts, EDTRepository edt, EventsRepository events, TextbookRepository textbook, SchoolbagRepository schoolbag, MessageRepository messages, NewsRepository news)
        {
            Params = @params;
            Subscriptions = subscriptions;
            Links = links;
            Circular = circular;
            Invoices = invoices;
            Attendances = attendances;
            Notices = notices;
            Notes = notes;
            Transcripts = transcripts;
            EDT = edt;
            Events = events;
            Textbook = textbook;
            Schoolbag = schoolbag;
            Messages = messages;
            News = news;
        }

        public readonly ParamsRepository Params;

        public readonly SubscriptionsRepository Subscriptions;

        public readonly LinksRepository Links;
        public readonly CircularRepository Circular;
        public readonly InvoicesRepository Invoices;
        public readonly AttendanceRepository Attendances;
        public readonly NoticeRepository Notices;
        public readonly NoteRepository Notes;
        public readonly TranscriptRepository Transcripts;
        public readonly EDTRepository EDT;
        public readonly EventsRepository Events;
        public readonly TextbookRepository Textbook;
        public readonly SchoolbagRepository Schoolbag;
        public readonly MessageRepository Messages;
        public readonly NewsRepository News;

    }
}
