/*
 * Holds the routing fields of a queue message, filled from explicit values or read by name from
 * AMQP header properties; the empty constructor allows object initializers.
 */
using System;

using RabbitMQ.Client;

namespace selvaRex.Mobile.Lib.Models;

public record QueueMessageItem
{
    public QueueMessageItem()
    {
    }

    /// <summary>
    /// Extra stays null here; this is the only constructor that sets NotificationId.
    /// </summary>
    public QueueMessageItem(Guid? subscriptionId, Guid? studentId, MessageType type, string key, int notificationId)
    {
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Type = type;
        Key = key;
        NotificationId = notificationId;
    }

    /// <summary>
    /// NotificationId stays 0; each property is looked up under its own name.
    /// </summary>
    public QueueMessageItem(IBasicProperties properties)
    {
        Type = properties.GetPropertyValue<MessageType>("Type");
        Key = properties.GetPropertyValue<string>("Key");
        SubscriptionId = properties.GetPropertyValue<Guid?>("SubscriptionId");
        StudentId = properties.GetPropertyValue<Guid?>("StudentId");
        Extra = properties.GetPropertyValue<string>("Extra");
    }

    public MessageType Type { get; init; }

    public string Key { get; init; }

    public Guid? SubscriptionId { get; init; }

    public Guid? StudentId { get; init; }

    public string Extra { get; init; }

    public int NotificationId { get; init; }
}
