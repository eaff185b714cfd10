/*
 * Exercises data entries and related types through the program's static registries. It checks the
 * descriptor found for documents, session tools and data entries, and how host fields map onto
 * each type's own section. It also checks which data entry subtypes are registered and how they
 * name an entry, what the custom clipboard actions offer and copy, and which credit cards a
 * notification refresh reports. The credit card test swaps the current data source and restores it
 * afterwards, which is why the class sits in a collection with parallel runs turned off.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests below change the current data source; they run alone, after the others.
    /// </summary>
    [CollectionDefinition(nameof(DataEntryTests), DisableParallelization = true)]
    public class DataEntryTestsCollection
    {
    }

    /// <summary>
    /// Data entries, documents, session tools and the notifications: their fields written and
    /// read back through the registries and their descriptors.
    /// </summary>
    [Collection(nameof(DataEntryTests))]
    public class DataEntryTests
    {
        [Fact]
        public void DocumentsKeepTheirPasswordAndOnlyTheKeyGeneratorToolHasAPrivateKey()
        {
            var document = new Connection { ConnectionType = ConnectionType.Document };
            Assert.IsType<ConnectionDocumentTypeDescriptor>(ConnectionTypeManager.Find(document));

            // For a document the host password is stored in its Document section and not in the
            // entry's own Password field; ConnectionTypeService.GetHostPassword reads it from that
            // section.
            document.HostPassword = "pdf-secret";
            Assert.Equal("pdf-secret", document.Document.Password);
            Assert.Equal("pdf-secret", ConnectionTypeService.GetHostPassword(document));
            Assert.Null(document.Password);

            var tool = new Connection { ConnectionType = ConnectionType.SessionTool };
            var descriptor = ConnectionTypeManager.Find(tool);
            // The session tool keeps its key file name in the Terminal section. The descriptor's
            // GetPrivateKey returns an object carrying that name, and returns null for a null
            // entry.
            tool.Terminal.PrivateKeyFileName = "/home/me/.ssh/id_ed25519";
            Assert.Equal("/home/me/.ssh/id_ed25519", descriptor.GetPrivateKey(tool).PrivateKeyFileName);
            Assert.Null(descriptor.GetPrivateKey(null));
        }

        [Fact]
        public void CreditCardsOfTheDataSourceThatExpiredOrExpireWithinThreeMonthsAreNotified()
        {
            // A new folder for each run keeps the XML file apart from other runs; the finally
            // block deletes it.
            var folder = Path.Combine(Path.GetTempPath(), "rdm-dataentry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Kept so the finally block can put back the data source that was current before,
            // since later tests read from it.
            var previous = DataSourceService.DataSource;
            try
            {
                // Expiry dates are built from today, so the three cards fall into the expired,
                // expiring-soon and valid cases whatever day the test runs. Months and years are
                // written in different forms ("1" and "12", two-digit and four-digit years), so
                // both forms reach the expiry check.
                var nextMonth = DateTime.Now.AddMonths(1);
                var expired = NewCreditCard("Old card", "12", (DateTime.Now.Year - 1).ToString());
                var expiring = NewCreditCard("Expiring card", nextMonth.Month.ToString("00"), nextMonth.Year.ToString().Substring(2));
                var valid = NewCreditCard("New card", "1", (DateTime.Now.Year + 3).ToString());

                var dataSource = new XmlConnectionDataSource { Name = "Cards", FileName = Path.Combine(folder, "Connections.xml") };
                foreach (var card in new[] { expired, expiring, valid })
                {
                    dataSource.SaveConnection(card);
                }

                // Refresh reads from the current data source, so the cards are saved first and the
                // source is switched before notifications are collected.
                DataSourceService.ChangeDataSource(dataSource);
                var ids = new[] { expired, expiring, valid }.Select(c => c.ID.ToString()).ToArray();
                // Filtering by descriptor ID and by these three IDs keeps any other notification
                // out of the assertions.
                var notifications = NotificationManager.Refresh().Where(n => n.DescriptorID == "ExpiredCreditCard" && ids.Contains(n.ConnectionID)).ToArray();

                // The card valid for three more years raises no notification.
                Assert.Equal(new[] { "Old card", "Expiring card" }, notifications.Select(n => n.SourceName).ToArray());
                // An already expired card is reported at High level, and one expiring next month
                // at Medium.
                Assert.Equal(NotificationInfoLevel.High, notifications[0].Level);
                Assert.Equal(NotificationInfoLevel.Medium, notifications[1].Level);
                // For a card expiring next month the day count must stay between 1 and 62,
                // whatever today's date is.
                Assert.InRange(notifications[1].Days, 1, 62);
                Assert.Equal(expiring.ID.ToString(), notifications[1].ConnectionID);
                Assert.IsType<NotificationExpiredCreditCardDescriptor>(NotificationManager.Find(notifications[1].DescriptorID));
            }
            finally
            {
                DataSourceService.ChangeDataSource(previous);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EveryDataEntryTypeIsRegisteredAndTheEntryIsNamedAfterTheTypesItHolds()
        {
            // The expected list holds every public, non-abstract DataEntryConnectionTypeDescriptor
            // subclass in the assembly, ordered by type name with ordinal comparison. The
            // service's Descriptors must match it in content and in order, so every new public
            // subtype must appear there in name order.
            var expected = typeof(DataEntryConnectionTypeDescriptor).Assembly.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(DataEntryConnectionTypeDescriptor).IsAssignableFrom(t))
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .ToArray();
            Assert.Equal(expected, DataEntryConnectionTypeService.Descriptors.Select(d => d.GetType()).ToArray());

            // The entry holds three types, but the expected name lists only bank information and
            // credit card, and FindAll returns only those two descriptors, so the alarm type is
            // left out of both.
            var entry = NewDataEntry("Wallet", DataEntryConnectionType.BankInfo, DataEntryConnectionType.CreditCard, DataEntryConnectionType.Alarm);
            var bank = DataEntryConnectionTypeService.Find(DataEntryConnectionType.BankInfo);
            Assert.IsType<DataEntryBankConnectionTypeDescriptor>(bank);
            Assert.Equal("Bank", bank.NameID);
            // TypeName builds the label from all of the entry's types, not only from the
            // descriptor it is called on.
            Assert.Equal("Data (Bank Information, Credit Card)", bank.TypeName(entry));
            Assert.Equal(new[] { bank, DataEntryConnectionTypeService.Find(DataEntryConnectionType.CreditCard) }, DataEntryConnectionTypeService.FindAll(entry));
        }

        [Fact]
        public void DataEntriesReadTheHostFromTheirUrlAndAnEmailAccountAnswersWithItsAddress()
        {
            var web = NewDataEntry("Webmail", DataEntryConnectionType.Web);
            // The entry's Host is taken from the host part of the URL; a string that is not an
            // address gives null.
            web.DataEntry.Url = "https://mail.example.com/login";
            web.HostUserName = "jdoe";
            web.HostDomain = "EXAMPLE";
            // For a web data entry the user name goes to DataEntry.UserName and the domain reads
            // back through GetHostDomain. A password set here is not kept, so reading it back
            // gives null.
            web.HostPassword = "not kept";

            Assert.IsType<DataEntryDescriptor>(ConnectionTypeManager.Find(web));
            Assert.Equal("mail.example.com", web.Host);
            Assert.Equal("jdoe", web.DataEntry.UserName);
            Assert.Equal("EXAMPLE", ConnectionTypeService.GetHostDomain(web));
            Assert.Null(web.HostPassword);

            web.DataEntry.Url = "not an address";
            Assert.Null(web.Host);

            var mailbox = NewDataEntry("Mailbox", DataEntryConnectionType.EmailAccount);
            mailbox.HostUserName = "jdoe";
            mailbox.DataEntry.Email = "jdoe@example.com";
            // For an email account HostUserName reads the Email field, so the user name set just
            // before is not what comes back.
            Assert.Equal("jdoe@example.com", mailbox.HostUserName);
        }

        [Fact]
        public void OnlyTheFilledFieldsOfTheEntrysTypesAreOfferedForTheClipboardAndCopied()
        {
            Gtk.Application.Init();
            var entry = NewDataEntry("Cards", DataEntryConnectionType.CreditCard, DataEntryConnectionType.BankInfo);
            entry.DataEntry.CreditCardNumber = "4111111111111111";
            var descriptor = ConnectionTypeManager.Find(entry);

            // Clipboard slots follow the entry's types in order: slot 0 is the credit card number
            // and slot 1 the bank account. A slot whose field is empty offers no text, so slot 1
            // gives null until the account number is filled.
            Assert.Equal(UIResources.butCopy + " " + UIResources.butCreditCardNumber, descriptor.GetCustomClipboardText(entry, 0));
            Assert.Null(descriptor.GetCustomClipboardText(entry, 1));

            entry.DataEntry.BankAccountNumber = "12-3456";
            Assert.Equal(SvgNames.Bank, descriptor.GetCustomClipboardSvgName(entry, 1));

            // ExecuteCustomClipboard copies the field of the given slot, as the text read back
            // after each call shows.
            descriptor.ExecuteCustomClipboard(entry, 1);
            Assert.Equal("12-3456", ClipboardService.GetText());
            descriptor.ExecuteCustomClipboard(entry, 0);
            Assert.Equal("4111111111111111", ClipboardService.GetText());
        }

        /// <summary>
        /// Builds an unsaved data entry holding one DataEntryConnectionTypeInfo for each given
        /// type, in the given order.
        /// </summary>
        private static Connection NewDataEntry(string name, params DataEntryConnectionType[] types)
        {
            var connection = new Connection { ConnectionType = ConnectionType.DataEntry, Name = name };
            connection.DataEntry.ConnectionTypes.AddRange(types.Select(t => new DataEntryConnectionTypeInfo(t)));
            return connection;
        }

        /// <summary>
        /// Builds a credit card data entry with a fixed card number and with the expiry month and
        /// year passed as text, exactly as given.
        /// </summary>
        private static Connection NewCreditCard(string name, string month, string year)
        {
            var connection = new Connection { ConnectionType = ConnectionType.DataEntry, Name = name };
            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.CreditCard));
            connection.DataEntry.CreditCardNumber = "4111111111111111";
            connection.DataEntry.CreditCardExpirationMonth = month;
            connection.DataEntry.CreditCardExpirationYear = year;
            return connection;
        }
    }
}
