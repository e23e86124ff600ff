// Stand-in for the TELVOTIA API server, which can't be had here (see README). Usage:
//   dotnet run --project stubs/TelvotiaServer -- --urls http://127.0.0.1:5080 --accounts "$PWD/stubs/TelvotiaServer/accounts.json"
TelvotiaServer.StandInServer.Create(args).Run();
