// Stand-in for the print service's cloud: one process on 127.0.0.1 (port from appsettings.json or
// --urls) serving its IoT hub.
Cloud.CloudHost.Build(args).Run();
