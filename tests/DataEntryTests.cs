using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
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

            document.HostPassword = "pdf-secret";
            Assert.Equal("pdf-secret", document.Document.Password);
            Assert.Equal("pdf-secret", ConnectionTypeService.GetHostPassword(document));
            Assert.Null(document.Password);

            var tool = new Connection { ConnectionType = ConnectionType.SessionTool };
            var descriptor = ConnectionTypeManager.Find(tool);
            tool.Terminal.PrivateKeyFileName = "/home/me/.ssh/id_ed25519";
            Assert.Equal("/home/me/.ssh/id_ed25519", descriptor.GetPrivateKey(tool).PrivateKeyFileName);
            Assert.Null(descriptor.GetPrivateKey(null));
        }

        [Fact]
        public void CreditCardsOfTheDataSourceThatExpiredOrExpireWithinThreeMonthsAreNotified()
        {
            var folder = Path.Combine(Path.GetTempPath(), "rdm-dataentry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var previous = DataSourceService.DataSource;
            try
            {
                var nextMonth = DateTime.Now.AddMonths(1);
                var expired = NewCreditCard("Old card", "12", (DateTime.Now.Year - 1).ToString());
                var expiring = NewCreditCard("Expiring card", nextMonth.Month.ToString("00"), nextMonth.Year.ToString().Substring(2));
                var valid = NewCreditCard("New card", "1", (DateTime.Now.Year + 3).ToString());

                var dataSource = new XmlConnectionDataSource { Name = "Cards", FileName = Path.Combine(folder, "Connections.xml") };
                foreach (var card in new[] { expired, expiring, valid })
                {
                    dataSource.SaveConnection(card);
                }

                DataSourceService.ChangeDataSource(dataSource);
                var notifications = NotificationManager.Refresh().Where(n => n.DescriptorID == "ExpiredCreditCard").ToArray();

                Assert.Equal(new[] { "Old card", "Expiring card" }, notifications.Select(n => n.SourceName).ToArray());
                Assert.Equal(NotificationInfoLevel.High, notifications[0].Level);
                Assert.Equal(NotificationInfoLevel.Medium, notifications[1].Level);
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
