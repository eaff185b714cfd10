/*
 * Runs attachment and search tests against a fresh SQLite file in a temporary folder. The
 * constructor makes that file the current data source, saves two entries into it and registers a
 * proxy user interface. Dispose puts back the earlier data source and interface and deletes the
 * folder. These are process-wide settings, so each test depends on the constructor having set them
 * and on Dispose restoring them.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Attachments and advanced search on the entries of a SQLite data source made current.
    /// </summary>
    public class AttachmentSearchTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's database and files apart; xUnit builds one
        /// instance per test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-attach-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// These are read when the instance is created, before the constructor swaps anything, so
        /// Dispose can restore them.
        /// </summary>
        private readonly BaseConnectionDataSource previousDataSource = DataSourceService.DataSource;

        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();

        private readonly Connection web = new Connection { ID = Guid.NewGuid(), Name = "Web server", ConnectionType = ConnectionType.RDPConfigured, Host = "web01" };

        public AttachmentSearchTests()
        {
            Directory.CreateDirectory(this.folder);
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(this.folder, "Vault.db") };
            // Each set-up step is asserted, so a failed database set-up stops the test here rather
            // than inside its assertions.
            Assert.True(dataSource.Initialize());
            Assert.True(DataSourceService.ChangeDataSource(dataSource));
            ConnectionService.SaveConnection(dataSource, this.web);
            ConnectionService.SaveConnection(dataSource, new Connection { ID = Guid.NewGuid(), Name = "Mail server", ConnectionType = ConnectionType.RDPConfigured, Host = "mail01" });
            // GetTransparentProxy returns an object that is an IUIService, so every interface call
            // lands in AttachmentUI.Invoke.
            ServiceLocator.Register((IUIService)new AttachmentUI().GetTransparentProxy());
        }

        public void Dispose()
        {
            ServiceLocator.Register(this.previousUI);
            DataSourceService.ChangeDataSource(this.previousDataSource);
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void AttachmentIsAddedOpenedAndDeleted()
        {
            var file = Path.Combine(this.folder, "runbook.txt");
            File.WriteAllText(file, "restart nginx");

            // Adding goes through the interface's ShowAttachment, which the proxy answers with OK
            // after filling in the file name and description.
            var id = AttachmentManager.AddAttachment(this.web, file);

            var item = Assert.Single(AttachmentManager.GetAttachments(this.web));
            Assert.Equal(id, item.ID);
            Assert.Equal("Runbook", item.Title);
            var copy = Path.Combine(this.folder, "opened.txt");
            // Writes the stored content back out to a new file, so the check compares what was
            // stored rather than the source file.
            AttachmentManager.SaveToFile(item, copy, false);
            Assert.Equal("restart nginx", File.ReadAllText(copy));

            Assert.True(ConnectionManager.DataSource.Attachment.DeleteAttachment(item));
            Assert.Empty(AttachmentManager.GetAttachments(this.web));
        }

        [Fact]
        public void AdvancedSearchFindsTheMatchingEntryOrNothing()
        {
            var byHost = new SearchItemParameters { Data = { new SearchItemData { SearchItemType = SearchItemType.Host, Value = "WEB" } } };
            // "WEB" finds the host "web01", so the host search matches part of a host in any
            // letter case, and "mail01" is left out.
            Assert.Equal(this.web.ID, Assert.Single(AdvancedSearchManager.Search(byHost)).ID);

            // With Exact on Name, "server" equals neither "Web server" nor "Mail server", so
            // nothing comes back.
            var none = new SearchItemParameters { Data = { new SearchItemData { SearchItemType = SearchItemType.Name, Value = "server", ExpressionOption = SearchItemText.Exact } } };
            Assert.Empty(AdvancedSearchManager.Search(none));
        }

        /// <summary>
        /// Describes each new attachment as "Runbook" and runs the waited work at once.
        /// </summary>
        private class AttachmentUI : RealProxy
        {
            public AttachmentUI()
                : base(typeof(IUIService))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                object result = null;
                if (call.MethodName == nameof(IUIService.ShowAttachment))
                {
                    var item = (AttachmentItem)call.Args[0];
                    item.Filename = (string)call.Args[2];
                    item.Description = "Runbook";
                    // Only ShowAttachment answers OK. ShowWaitProgress runs its action at once, so
                    // the work is finished before the call returns, and every other method gets
                    // null.
                    result = System.Windows.Forms.DialogResult.OK;
                }
                else if (call.MethodName == nameof(IUIService.ShowWaitProgress) && call.Args[1] is Action action)
                {
                    action();
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
