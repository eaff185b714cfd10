using System;
using System.Configuration;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SFTP data source and the FTP data source over an SSH tunnel, against the sshd
    /// (RDM_SSH_PORT, key RDM_SSH_KEY) and vsftpd that .ci/run starts for the test user.
    /// </summary>
    public class SftpDataSourceTests
    {
        private static readonly string Host = ConfigurationManager.AppSettings["FtpTestHost"];
        private static readonly string User = ConfigurationManager.AppSettings["FtpTestUser"];
        private static readonly string Password = ConfigurationManager.AppSettings["FtpTestPassword"];
        private static readonly int SshPort = int.Parse(Environment.GetEnvironmentVariable("RDM_SSH_PORT") ?? "0");

        [SshFact]
        public void SftpDataSourceWritesWithThePasswordWhatItReadsWithThePrivateKey()
        {
            SavesAndReadsBack(fileName => CreateSftpDataSource(fileName, null), fileName => CreateSftpDataSource(fileName, Environment.GetEnvironmentVariable("RDM_SSH_KEY")));
        }

        [SshFact]
        public void FtpDataSourceGoesThroughTheSshTunnel()
        {
            SavesAndReadsBack(fileName =>
            {
                var dataSource = new FtpConnectionDataSource { Name = "FTP over SSH", Filename = fileName };
                dataSource.FtpConnection.Host = Host;
                dataSource.FtpConnection.Port = int.Parse(ConfigurationManager.AppSettings["FtpTestPort"]);
                dataSource.FtpConnection.UserName = User;
                dataSource.FtpConnection.Password = Password;
                dataSource.FtpConnection.UseFtpOverSsh = true;
                dataSource.FtpConnection.FtpSshHost = Host;
                dataSource.FtpConnection.FtpSshPort = SshPort;
                dataSource.FtpConnection.FtpSshUserName = User;
                dataSource.FtpConnection.FtpSshPassword = Password;
                return dataSource;
            });
        }

        /// <summary>
        /// An entry saved by one data source is read by another of the same file (made by
        /// createReader when given), each read with no wait on the server.
        /// </summary>
        internal static void SavesAndReadsBack(Func<string, BaseConnectionDataSource> create, Func<string, BaseConnectionDataSource> createReader = null)
        {
            var fileName = "rdm-tests/" + Guid.NewGuid().ToString("N") + ".xml";
            var writer = create(fileName);
            Assert.True(writer.Initialize());
            Assert.Empty(writer.GetConnections());
            var entry = new Connection { Name = "Saved entry", ConnectionType = ConnectionType.RDPConfigured };
            Assert.True(writer.SaveConnection(entry));

            var reader = (createReader ?? create)(fileName);
            Assert.True(reader.Initialize());
            var watch = Stopwatch.StartNew();
            Assert.Contains(reader.GetConnections(), c => c.ID == entry.ID && c.Name == "Saved entry");
            Assert.True(watch.ElapsedMilliseconds < 4000, "The read waited " + watch.ElapsedMilliseconds + " ms");
        }

        /// <summary>
        /// The private key goes with the data source's SSH settings (UseFtpOverSsh, no tunnel
        /// host), as its view sets them.
        /// </summary>
        private static SFTPConnectionDataSource CreateSftpDataSource(string fileName, string keyFile)
        {
            var dataSource = new SFTPConnectionDataSource { Name = "SFTP", Filename = fileName, Password = keyFile == null ? Password : null };
            dataSource.FtpConnection.Host = Host;
            dataSource.FtpConnection.Port = SshPort;
            dataSource.FtpConnection.UserName = User;
            dataSource.FtpConnection.UseFtpOverSsh = keyFile != null;
            dataSource.FtpConnection.PrivateKeyType = PrivateKeyType.File;
            dataSource.FtpConnection.PrivateKeyFileName = keyFile;
            return dataSource;
        }

        /// <summary>
        /// A fact skipped, saying why, when RDM_SSH_PORT and RDM_SSH_KEY are not set.
        /// </summary>
        internal sealed class SshFactAttribute : FactAttribute
        {
            public SshFactAttribute()
            {
                if (SshPort == 0 || string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RDM_SSH_KEY")))
                {
                    this.Skip = "No sshd to test against: set RDM_SSH_PORT and RDM_SSH_KEY (.ci/run does, for the sshd it starts).";
                }
            }
        }
    }
}
