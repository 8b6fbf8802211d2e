// Stand-in for the print service's cloud: one process on 127.0.0.1 (port from appsettings.json or
// --urls) serving its configuration, printers and printing services, a Graph /me and its IoT hub;
// blob storage is Azurite's (start.sh starts both).
Cloud.CloudHost.Build(args).Run();
