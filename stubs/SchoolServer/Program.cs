// Stand-in for the school back-end the app talks to (HTTP API and RabbitMQ pushes, see shared/inventory/api.md).
SchoolServer.SchoolServerApp.Build(args).Run();
