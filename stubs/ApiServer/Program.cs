// Runs the stand-in for the ZALRATEC API: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
ApiServer.Create(Path.Combine(AppContext.BaseDirectory, "data"), args).Run();
