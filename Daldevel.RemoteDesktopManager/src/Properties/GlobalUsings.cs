// Some files of the core name ImageResources without importing Daldevel.RemoteDesktopManager.Properties
// (e.g. DataEntryConnectionTypeDescriptor, HtmlExportManager); this alias lets every file of the
// core reach the one class.
global using ImageResources = Daldevel.RemoteDesktopManager.Properties.ImageResources;

// The database data sources import both System.Security (SecureString) and the program's
// managers; SecurityManager is always the program's one.
global using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;
