/*
 * Immutable change notice: message type, key, optional subscription and student ids, operation,
 * batch details and a free-form tag object.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

public class DataChangedArgs
{
    public MessageType Type { get; init; }

    public string Key { get; init; }

    public Guid? Subscription { get; init; }

    public Guid? Student { get; init; }

    public Operation Operation { get; init; }

    public BatchProcessing Batch { get; init; }

    public object Tag { get; init; }
}
