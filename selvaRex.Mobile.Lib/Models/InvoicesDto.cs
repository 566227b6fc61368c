/*
 * Stores one InvoiceModel for a subscription as a row of the Invoices SQLite table, copying its
 * month, amount and paid flag.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Invoices")]
    public record InvoicesDto
    {
        public InvoicesDto()
        {

        }

        /// <summary>
        /// Takes the id from the caller rather than generating one, so the object can carry the
        /// same primary key as a stored row.
        /// </summary>
        public InvoicesDto(Guid id, Guid subscriptionId, InvoiceModel model)
        {
            Id = id;
            SubscriptionId = subscriptionId;
            Month = model.Month;
            Amount = model.Amount;
            Paid = model.Paid;
        }

        public InvoicesDto(Guid subscriptionId, InvoiceModel model)
        {
            Id = Guid.NewGuid();
            SubscriptionId = subscriptionId;
            Month = model.Month;
            Amount = model.Amount;
            Paid = model.Paid;
        }

        [PrimaryKey]
        public Guid Id { get; init; }

        public Guid SubscriptionId { get; init; }

        public int Month { get; init; }

        public decimal Amount { get; init; }

        public bool Paid { get; init; }


    }
}
