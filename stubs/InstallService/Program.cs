// Stand-in for the install service and the Dozuki guide search, which are not part of this project.
BrameBex.InstallService.InstallServiceApp.Build(args).Run();
