using System;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents the information about the daily done tasks of a textbook.
/// </summary>
public class TextbookDailyDoneInfo
{
    /// <summary>
    /// Gets or sets the unique identifier of the student.
    /// </summary>
    public Guid StudentId { get; set; }

    /// <summary>
    /// Gets or sets the date of the done tasks.
    /// </summary>
    public string Date { get; set; }

    /// <summary>
    /// Gets or sets the total number of tasks for the day.
    /// </summary>
    public int ItemCount { get; set; }

    /// <summary>
    /// Gets or sets the number of tasks that are done for the day.
    /// </summary>
    public int DoneCount { get; set; }
}
