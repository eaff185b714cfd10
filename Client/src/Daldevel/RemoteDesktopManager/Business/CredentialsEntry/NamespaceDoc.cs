namespace Daldevel.RemoteDesktopManager.Business.CredentialsEntry
{
    // The credential entries' own types; files name this namespace in their usings.
}
