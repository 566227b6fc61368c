/*
 * Holds one PaymentSummary of a subscription as a row of the Payment_summary SQLite table, copying
 * the year, student id, name, type and amount.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Payment_summary")]
    public record PaymentSummaryDto
    {
        /// <summary>
        /// Kept parameterless so sqlite-net can build the object when it reads rows.
        /// </summary>
        public PaymentSummaryDto()
        {

        }

        public PaymentSummaryDto(Guid id, Guid subscriptionId,PaymentSummary model)
        {
            Id = id;
            SubscriptionId = subscriptionId;
            Year = model.Year;
            StudentId = model.StudentId;
            Name = model.Name;
            Type = model.Type;
            Amount = model.Amount;
        }

        /// <summary>
        /// Copies the same fields as the constructor above but uses a new Guid as Id, so two
        /// objects built from one model compare unequal as records.
        /// </summary>
        public PaymentSummaryDto(Guid subscriptionId, PaymentSummary model)
        {
            Id = Guid.NewGuid();
            SubscriptionId = subscriptionId;
            Year = model.Year;
            StudentId = model.StudentId;
            Name = model.Name;
            Type = model.Type;
            Amount = model.Amount;
        }

        [PrimaryKey]
        public Guid Id { get; init; }

        public Guid SubscriptionId { get; init; }

        public string Year { get; init; }

        public Guid StudentId { get; init; }

        public string Name { get; init; }

        public string Type { get; init; }

        public decimal Amount { get; init; }
    }
}
