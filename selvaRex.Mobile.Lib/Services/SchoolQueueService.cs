/*
 * Publishes messages from the mobile app to a RabbitMQ broker over one cached channel and
 * connection. Connection settings come from the Session, which is resolved from the service
 * provider on first use. Every post asks GetChannel for a channel, which opens one on the first
 * call and reopens it once it has closed. The message then goes to "mobile-queue" with Type, Key
 * and SubscriptionId headers. If no channel can be had, posting returns an OK result holding false
 * instead of throwing.
 */
using selvaRex.Mobile.Lib.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using RabbitMQ.Client;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace selvaRex.Mobile.Lib.Services;

public class SchoolQueueService
{
    Session session;

    /// <summary>
    /// Resolved on first access and cached; while the provider returns null the lookup repeats on
    /// each access.
    /// </summary>
    public Session Session => this.session ??= this.ServiceContainer.GetService<Session>();

    public IServiceProvider ServiceContainer { get; }

    public SchoolQueueService(IServiceProvider serviceContainer)
    {
        this.ServiceContainer = serviceContainer;
    }

    string GetQueueIP()
    {
        if (this.Session.QueueInfo == null)
            return string.Empty;
        if (!this.Session.QueueInfo.IPAddress.StartsWith("127.0.0.1"))
            return this.Session.QueueInfo.IPAddress;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
            return "10.0.2.2";
        return "127.0.0.1";
    }

    IModel channel;

    IConnection connection;

    /// <summary>
    /// Any exception while connecting is swallowed: the channel is cleared and null is returned, so
    /// the next call tries to connect again.
    /// </summary>
    public IModel GetChannel()
    {
        try
        {
            if (this.channel == null)
            {
                IConnection connection = new ConnectionFactory()
                {
                    ClientProvidedName = $"Mobile {this.Session.RegistrationId:N}",
                    HostName = GetQueueIP(),
                    UserName = this.Session.QueueInfo.UserName,
                    Password = this.Session.QueueInfo.UserPassword,
                    VirtualHost = this.Session.QueueInfo.VirtualHost,
                    Port = this.Session.QueueInfo.Port,
                    RequestedHeartbeat = TimeSpan.FromSeconds(30)
                }.CreateConnection();

                this.connection = connection;
                this.channel = connection.CreateModel();
                return channel;
            }

            // A closed channel cannot be reused, so both it and its connection are disposed before
            // new ones are opened with the same settings.
            if (!this.channel.IsOpen)
            {
                this.channel.Dispose();
                this.connection?.Dispose();
                IConnection connection = new ConnectionFactory()
                {
                    ClientProvidedName = $"Mobile {this.Session.RegistrationId:N}",
                    HostName = GetQueueIP(),
                    UserName = this.Session.QueueInfo.UserName,
                    Password = this.Session.QueueInfo.UserPassword,
                    VirtualHost = this.Session.QueueInfo.VirtualHost,
                    Port = this.session.QueueInfo.Port,
                    RequestedHeartbeat = TimeSpan.FromSeconds(30)
                }.CreateConnection();

                this.connection = connection;
                this.channel = connection.CreateModel();
            }

            return this.channel;
        }
        catch (Exception)
        {
            this.channel = null;
            return null;
        }
    }

    /// <summary>
    /// The body is whatever ToMessageBody produces for the message; the key header lets the
    /// receiver identify which item is meant.
    /// </summary>
    Response<bool> Post<T>(T message, MobileMessageType type, string key)
    {
        var channel = this.GetChannel();
        if (channel == null)
            return Response<bool>.OkResult(false);

        var properties = channel.CreateBasicProperties();
        properties.Headers = new Dictionary<string, object>()
        {
            { "Type", (int)type },
            { "Key", key },
            { "SubscriptionId", this.Session.CurrentSubscription.Id.ToString() }
        };

        string queue = "mobile-queue";
#pragma warning disable CS0618 // Type or member is obsolete
        // The empty exchange name selects the broker's default exchange, which routes by queue
        // name, so the message lands directly in "mobile-queue".
        channel.BasicPublish("", queue, properties, message.ToMessageBody());
#pragma warning restore CS0618 // Type or member is obsolete
        return Response<bool>.OkResult(true);

    }

    public Response<bool> PostMessage(MessageOutbox message)
    {
        return this.Post(message, MobileMessageType.Message, message.Id.ToString());
    }

    public Response<bool> PostMessageResponse(MessageResponse message)
    {
        return this.Post(message, MobileMessageType.MessageResponse, message.MessageId.ToString());
    }


    /// <summary>
    /// Sends only headers with an empty body, for notices whose type and key carry all the meaning.
    /// </summary>
    public Response<bool> Post(MobileMessageType type, string key)
    {
        var channel = this.GetChannel();
        if (channel == null)
            return Response<bool>.OkResult(false);

        var properties = channel.CreateBasicProperties();

        properties.Headers = new Dictionary<string, object>()
        {
            { "Type", (int)type },
            { "Key", key },
            { "SubscriptionId", this.Session.CurrentSubscription.Id.ToString() }
        };

        string queue = "mobile-queue";

        channel.BasicPublish("", queue, properties, Array.Empty<byte>());

        return Response<bool>.OkResult(true);

    }

}
