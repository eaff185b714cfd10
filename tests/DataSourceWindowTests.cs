/*
 * Runs the data source view and the data source service against a throwaway config folder. The
 * constructor creates a unique temp folder and points XDG_CONFIG_HOME at it, so the list file
 * written by the service lands there. The fields record the previous variable, the current data
 * source and the registered UI service, and Dispose puts all three back before deleting the
 * folder. The master key test registers a RealProxy as the UI service; it replays queued answers
 * and records every call, so prompts and errors can be checked in the order they happened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data sources window's work, through the code it calls: a new data source of a kind is
    /// set up in its view, joins the list file and can be switched to; a wrong master key is
    /// refused.
    /// </summary>
    public class DataSourceWindowTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets a folder
        /// of its own and runs never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-dsw-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these three record the state
        /// before the constructor changes XDG_CONFIG_HOME.
        /// </summary>
        private readonly string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly BaseConnectionDataSource previousDataSource = DataSourceService.DataSource;
        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();

        public DataSourceWindowTests()
        {
            Directory.CreateDirectory(this.folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.previousConfig);
            // Registers back the UI service recorded at construction, undoing the proxy that
            // WrongMasterKeyIsRefused registered.
            ServiceLocator.Register(this.previousUI);

            // The service is switched back before the folder goes, so the current data source no
            // longer refers to files inside it.
            DataSourceService.ChangeDataSource(this.previousDataSource);
            // Recursive delete, because the folder holds the list file and the data source files
            // the tests created.
            Directory.Delete(this.folder, true);
        }

        [Theory]
        [InlineData(typeof(XmlConnectionDataSource), "txtFilename", "Team.xml")]
        [InlineData(typeof(SQLiteConnectionDataSource), "txtDatabase", "Team.db")]
        public void AddedDataSourceIsInTheListFileAndCanBeSwitchedTo(Type kind, string fileEntry, string fileName)
        {
            // GTK has to be initialised before the view's widgets are built.
            Application.Init();
            // Reads the list from the list file under the temp config folder; after the reload
            // below, the local source is expected first.
            DataSourceService.LoadDataSources();

            // Picks the one supported template whose runtime type is exactly kind, so each
            // InlineData row selects its own kind; Single throws if none or several match.
            var dataSource = DataSourceTypeManager.CreateDataSource(BaseDataSourceView.SupportedDataSourceTypes.Single(d => d.GetType() == kind));
            var view = BaseDataSourceView.Create(dataSource, false);
            // Field reads the view's private Entry widgets by reflection, so setting Text is what
            // typing into the form would do.
            EntryCredentialPageTests.Field<Entry>(view, "txtName").Text = "Team " + kind.Name;
            EntryCredentialPageTests.Field<Entry>(view, fileEntry).Text = Path.Combine(this.folder, fileName);
            // Save has to accept the name and file before the data source is added to the list.
            Assert.True(view.Save());
            DataSourceService.AddDataSource(dataSource);

            // The list file is read from disk to show that adding wrote it, and not only the
            // in-memory list.
            Assert.Contains("Team " + kind.Name, File.ReadAllText(FileService.DataSourcesFileName));
            Assert.True(DataSourceService.ChangeDataSource(dataSource));
            // One saved entry gives the reload something to find in the new source.
            Assert.True(ConnectionService.SaveConnection(dataSource, new Connection { ID = Guid.NewGuid(), Name = "Router", ConnectionType = ConnectionType.SSH }));

            // After a fresh load the list must be the local source followed by the added one. The
            // current source must keep the added ID, so the switch outlives the reload.
            DataSourceService.LoadDataSources();
            Assert.Equal(new[] { DataSourceService.LocalDataSourceName, "Team " + kind.Name }, DataSourceService.DataSources.Select(d => d.Name));
            Assert.Equal(dataSource.ID, DataSourceService.DataSource.ID);
            Assert.Equal("Router", ConnectionService.Connections.Single().Name);
        }

        [Fact]
        public void WrongMasterKeyIsRefused()
        {
            var fileName = Path.Combine(this.folder, "Locked.xml");
            // The locked file is written by a source that is handed "right key" directly, and it
            // holds one entry.
            new XmlConnectionDataSource { FileName = fileName, MasterKeyPassword = "right key" }.SaveConnection(new Connection { ID = Guid.NewGuid(), Name = "Firewall" });
            // The answers queue holds "wrong key" and then null: the first prompt gets the wrong
            // key and the second gets null, which counts as a cancel.
            var ui = new PromptingUI("wrong key", null);
            // GetTransparentProxy returns an object that implements IUIService and routes every
            // call to Invoke.
            ServiceLocator.Register((IUIService)ui.GetTransparentProxy());

            // PromptForMasterKeyPassword makes the switch ask the UI. The calls must run in this
            // order: ask (wrong key), an error with the invalid key text, ask again (null). The
            // switch then fails and no entries are loaded.
            Assert.False(DataSourceService.ChangeDataSource(new XmlConnectionDataSource { Name = "Locked", FileName = fileName, PromptForMasterKeyPassword = true }));
            Assert.Empty(ConnectionService.Connections);
            Assert.Equal(new[] { "ShowAskMasterKey", "ShowErrorMessage " + MsgResources.TheMasterKeyIsInvalid, "ShowAskMasterKey" }, ui.Calls);

            // Both earlier answers are used up, so this key is the next one handed out, and a new
            // source object prompts again.
            ui.Answers.Enqueue("right key");
            Assert.True(DataSourceService.ChangeDataSource(new XmlConnectionDataSource { Name = "Locked", FileName = fileName, PromptForMasterKeyPassword = true }));
            Assert.Equal("Firewall", ConnectionService.Connections.Single().Name);
        }

        /// <summary>
        /// An IUIService that records each call ("Method arg") and answers the master key
        /// questions from its queue (null: the user cancels).
        /// </summary>
        private class PromptingUI : RealProxy
        {
            /// <summary>
            /// Passing the interface type makes the transparent proxy present itself as an
            /// IUIService.
            /// </summary>
            public PromptingUI(params string[] answers) : base(typeof(IUIService))
            {
                this.Answers = new Queue<string>(answers);
            }

            public Queue<string> Answers { get; }

            public List<string> Calls { get; } = new List<string>();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // A call is recorded as its name and its arguments joined by spaces. For example,
                // ShowErrorMessage with one text becomes "ShowErrorMessage " plus that text, and
                // ShowAskMasterKey with no arguments is just its name. Convert.ToString turns a
                // null argument into an empty string.
                this.Calls.Add(string.Join(" ", new[] { call.MethodName }.Concat(call.InArgs.Select(a => Convert.ToString(a)))));
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object value = null;
                if (call.MethodName == nameof(IUIService.ShowAskMasterKey))
                {
                    // An empty queue also answers null, so any extra prompt acts as a cancel.
                    value = this.Answers.Count > 0 ? this.Answers.Dequeue() : null;
                }
                else if (returnType != typeof(void) && returnType.IsValueType)
                {
                    // A value-type return gets its default (false, 0), because a null return
                    // cannot be unboxed into a value type; void and reference returns stay null.
                    value = Activator.CreateInstance(returnType);
                }

                // No out arguments are returned, and the caller's logical call context is passed
                // back unchanged.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
