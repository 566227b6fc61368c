// Stand-in for the school back-end the app talks to (HTTP API and RabbitMQ pushes).
SchoolServer.SchoolServerApp.Build(args).Run();
