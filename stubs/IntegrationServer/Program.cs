// Stand-in for the integration server (the real one can't be reached here): entry point.
IntegrationServer.IntegrationServerApp.Build(args, Console.Out).Run();
