// The entry type descriptors name ConnectionLogCloseMode both with and without importing
// RemoteDesktopManager.AddOn; this alias lets every file of the core reach the one enum.
global using ConnectionLogCloseMode = RemoteDesktopManager.AddOn.ConnectionLogCloseMode;
