/*
 * Records that carry payment data for display: per-student amounts, per-period due and paid
 * figures with a derived status, a yearly pivot whose totals are summed from its detail rows,
 * receipt history entries, and a state holding document bytes to share with its own navigation
 * object.
 */
using Nexsoft.Mobile.Framework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace selvaRex.Mobile.Lib.Models
{
    public record PaymentSummary
    {
        public string Year { get; init; }
        public Guid StudentId { get; init; }
        public string Name { get; init; }
        public string Type { get; init; }
        public decimal Amount { get; init; }
    }


    public record PaymentPeriode
    {
        public string Year { get; set; }
        public int Periode { get; set; }
        public string PeriodeName { get; set; }
        public decimal Due { get; set; }
        public decimal Paid { get; set; }
        /// <summary>
        /// The first check wins, so overpayment and a zero due both count as settled: Due 100, Paid
        /// 120 gives "Réglé"; Due 100, Paid 0 gives "Non réglé"; Due 100, Paid 40 gives
        /// "Partiellement réglé".
        /// </summary>
        public string Status
        {
            get
            {
                if (Due <= Paid)
                    return "Réglé";
                else if (Paid == 0)
                    return "Non réglé";
                else
                    return "Partiellement réglé";
            }
        }
    }


    public record PaymentSummaryPivot
    {
        public PaymentSummaryPivot(
            string year,
            IEnumerable<PaymentSummaryDetail> details,
            IEnumerable<PaymentPeriode> periodes)
        {
            Year = year;
            Details = details;
            Periodes = periodes;
        }

        public string Year { get; init; }
        public IEnumerable<PaymentSummaryDetail> Details { get; init; }
        public IEnumerable<PaymentPeriode> Periodes { get; init; }

        /// <summary>
        /// Totals are summed from Details on every read, and a null Details yields 0; Rest is
        /// summed from the rows, not computed as Due minus Paid.
        /// </summary>
        public decimal Due => Details?.Sum(x => x.Due) ?? 0;
        public decimal Paid => Details?.Sum(x => x.Paid) ?? 0;
        public decimal Rest => Details?.Sum(x => x.Rest) ?? 0;
    }
    public record PaymentSummaryDetail(
        string Student,
        decimal Due,
        decimal Paid,
        decimal Rest
    ) { }

    public record PaymentHistory
    {
        public Guid UId { get; init; }
        public DateTime Date { get; init; }
        public decimal Amount { get; init; }
        public string ReceiptNumber { get; init; }
        /// <summary>
        /// Unlike the init-only properties, Unread can be changed after creation.
        /// </summary>
        public bool Unread { get; set; } = false;
    }

    public record PaymentState
    {
        public string Title { get; set; }
        public byte[] Content { get; set; }
        public bool CanShare { get; set; } = true;
        public string ShareName { get; set; }
        public string ShareFilename { get; set; }

        /// <summary>
        /// Get-only and set in the constructor, so each state owns one navigation instance that
        /// cannot be replaced.
        /// </summary>
        public PushNavigation Navigation { get; }

        public PaymentState()
        {
            Navigation = new PushNavigation();
        }
    }
}
