/*
 * Holds one PaymentPeriode of a subscription as a row of the Payment_periode SQLite table, copying
 * the year, period, name, due and paid amounts from the model.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Payment_periode")]
    public record PaymentPeriodeDto
    {
        public PaymentPeriodeDto()
        {

        }

        public PaymentPeriodeDto(Guid id, Guid subscriptionId,PaymentPeriode model)
        {
            Id = id;
            SubscriptionId = subscriptionId;
            Year = model.Year;
            Periode = model.Periode;
            PeriodeName = model.PeriodeName;
            Due = model.Due;
            Paid = model.Paid;
        }

        /// <summary>
        /// Generates a new Guid on each call, so every object built this way gets its own primary
        /// key.
        /// </summary>
        public PaymentPeriodeDto(Guid subscriptionId, PaymentPeriode model)
        {
            Id = Guid.NewGuid();
            SubscriptionId = subscriptionId;
            Year = model.Year;
            Periode = model.Periode;
            PeriodeName = model.PeriodeName;
            Due = model.Due;
            Paid = model.Paid;
        }

        [PrimaryKey]
        public Guid Id { get; init; }

        public Guid SubscriptionId { get; init; }

        public string Year { get; init; }

        /// <summary>
        /// Unlike the identifying fields above, these four have public setters and can be changed
        /// after construction.
        /// </summary>
        public int Periode { get; set; }

        public string PeriodeName { get; set; }

        public decimal Due { get; set; }

        public decimal Paid { get; set; }
    }
}
