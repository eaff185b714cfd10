// HttpBrowserLinkerDefinition imports this namespace; none of its types is part of the program
// yet, so it is declared here for its using directive.
namespace Daldevel.RemoteDesktopManager.Business.SecretRepository
{
}
