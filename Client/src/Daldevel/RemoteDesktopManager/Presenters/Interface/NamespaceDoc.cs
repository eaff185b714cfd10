// ManagePasswordWindow and SystemMessageWindow import this namespace; none of its types is part of
// the program yet, so it is declared here, in the client that imports it, for their using directives.
namespace Daldevel.RemoteDesktopManager.Presenters.Interface
{
}
