// Some first-commit files import this namespace; none of its types is part of the program yet,
// so it is declared here for their using directives.
namespace Daldevel.RemoteDesktopManager.App
{
}
