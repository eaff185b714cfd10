// IVNCSession and RDPSession.2.cs import this namespace; none of its types is part of the program
// yet. A namespace without types is not visible from another assembly, so it is declared here, in
// the assembly of its users, for their using directives.
namespace Daldevel.RemoteDesktopManager.Backend
{
}
