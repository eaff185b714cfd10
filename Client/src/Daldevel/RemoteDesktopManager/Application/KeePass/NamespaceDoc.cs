namespace Daldevel.RemoteDesktopManager.Application.KeePass
{
    // The KeePass side of the credentials of folders; files name this namespace in their usings.
    // Note: in the client this makes Daldevel.RemoteDesktopManager.Application a namespace, so the
    // client's code inside the Daldevel.RemoteDesktopManager namespaces names the GTK
    // Application class in full (Gtk.Application).
}
