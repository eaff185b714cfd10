/*
 * Checks that a credential entry is resolved to the credential type descriptor and that its host
 * fields are read back through its Credentials section. It also checks that the default resolver
 * hands those values to an entry that uses the credential, and how password list items are ordered
 * for each sort choice.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Credentials: credential entries, the credential types that resolve them, and password
    /// lists.
    /// </summary>
    public class CredentialTests
    {
        [Fact]
        public void ACredentialEntryKeepsItsAccountInItsSectionAndItsTypeResolvesIt()
        {
            var credential = new Connection { ConnectionType = ConnectionType.Credential, Name = "Administrator" };
            // ConnectionTypeManager.Find picks the descriptor from the entry's ConnectionType, so
            // a Credential entry must map to CredentialTypeDescriptor.
            Assert.IsType<CredentialTypeDescriptor>(ConnectionTypeManager.Find(credential));

            credential.HostUserName = "admin";
            credential.HostDomain = "CORP";
            credential.HostPassword = "secret";
            Assert.Equal("admin", credential.Credentials.UserName);
            Assert.Equal("secret", credential.Credentials.Password);

            // The default credential type (None) gives back what the entry keeps, for the entry
            // that uses it.
            var owner = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            // The resolver is built on a clone of the Credentials section, so what it reports
            // comes from that copy. Execute gets the credential entry, the entry using it and the
            // destination, and must return true before its fields are read.
            var resolver = new DefaultCredentialResolverConnectionTypeDescriptor().CreateResolver(credential.Credentials.Clone());
            Assert.True(resolver.Execute(credential, owner, CredentialRepositoryDestination.ConnectionInformation));
            Assert.Equal("admin", resolver.UserName);
            Assert.Equal("CORP", resolver.Domain);
            Assert.Equal("secret", resolver.Password);
            // No private key was ever set on the credential, so the resolver reports none.
            Assert.Null(resolver.DataPrivateKey);
        }

        [Fact]
        public void PasswordListItemsAreSortedByPriorityThenUserOrByTitleOrDescription()
        {
            var items = new[]
            {
                new PasswordListItem { User = "carol", Description = "b", SortPriority = 1 },
                new PasswordListItem { User = "bob", Description = "c", SortPriority = 5 },
                new PasswordListItem { User = "alice", Description = "a", SortPriority = 1 }
            };

            // With Priority the item at SortPriority 5 comes first, and the two items sharing
            // priority 1 are then ordered by user.
            Assert.Equal(new[] { "bob", "alice", "carol" }, PasswordListHelper.SortPasswordListItems(items, PasswordListSortPriority.Priority).Select(i => i.User));
            // Title ordering here follows the user values, while Description follows the
            // descriptions "a", "b", "c", which gives a different order.
            Assert.Equal(new[] { "alice", "bob", "carol" }, PasswordListHelper.SortPasswordListItems(items, PasswordListSortPriority.Title).Select(i => i.User));
            Assert.Equal(new[] { "alice", "carol", "bob" }, PasswordListHelper.SortPasswordListItems(items, PasswordListSortPriority.Description).Select(i => i.User));
            // A null list gives back null rather than an empty sequence.
            Assert.Null(PasswordListHelper.SortPasswordListItems(null, PasswordListSortPriority.Priority));
        }
    }
}
