/*
 * Exercises the local services that the program registers at start: options saving and reloading,
 * the local log file, password quality text and colour, entry icons, and the HTML export of port
 * forwards. The constructor registers the default implementation of each service before every
 * test. Tests that touch the settings folder create it with TestSettings.Create and delete it in
 * finally. The class belongs to the SettingsCollection collection, so xUnit does not run it in
 * parallel with other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The options, local log, password strength, image and localization services, registered
    /// as the program's start does.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class LocalServicesTests
    {
        public LocalServicesTests()
        {
            // xUnit makes a new instance per test, so these registrations replace whatever an
            // earlier test left in the ServiceLocator.
            ServiceLocator.Register<IOptionService>(new DefaultOptionService());
            ServiceLocator.Register<ILocalLogService>(new DefaultLocalLogService());
            ServiceLocator.Register<IPasswordStrengthService>(new DefaultPasswordStrengthService());
            ServiceLocator.Register<IImageService>(new DefaultImageService());
            ServiceLocator.Register<ILocalizationService>(new DefaultLocalizationService());
            ServiceLocator.Register<IHtmlExportService>(new DefaultHtmlExportService());
        }

        [Fact]
        public void OptionsSavedThroughTheServiceAreReadBackByTheNextLoad()
        {
            var settings = TestSettings.Create("<Connections />");
            try
            {
                var service = ServiceLocator.Get<IOptionService>();
                service.LoadOptions();
                service.PingTimeout = 4321;
                // The value set on the service must survive the save and a fresh LoadOptions: 4321
                // is written, reloaded and compared.
                OptionService.SaveOptions(true);

                service.LoadOptions();
                Assert.Equal(4321, service.PingTimeout);
            }
            finally
            {
                // OptionManager reloads its options before the temporary settings folder is
                // removed.
                OptionManager.LoadOptions();
                Directory.Delete(settings, true);
            }
        }

        [Fact]
        public void ALocalLogLineGoesToTheFileThatTheViewLogWindowShows()
        {
            var settings = TestSettings.Create("<Connections />");
            try
            {
                ServiceLocator.Get<ILocalLogService>().InsertLog(LocalLogType.Warning, "disk almost full");
                // The log line is expected as the type in brackets followed by the message, in the
                // file named by FileService.LogFileName.
                Assert.Contains("[Warning] disk almost full", File.ReadAllText(FileService.LogFileName));
            }
            finally
            {
                Directory.Delete(settings, true);
            }
        }

        [Fact]
        public void APopularPasswordAndALongMixedOneGetTheirQualityText()
        {
            var service = ServiceLocator.Get<IPasswordStrengthService>();
            // Both estimates come from the zxcvbn method, and a common dictionary word must get
            // the "Popular password" text.
            var popular = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod("password");
            var strong = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod("q7#Vx!2mPz$9Lw@4Rt&8");

            Assert.Equal("Popular password", service.GetQualityText(popular));
            // Either of the two top quality texts is accepted for the long mixed password.
            Assert.Contains(service.GetQualityText(strong), new[] { "Very strong", "Perfect" });
            Assert.NotEqual(service.GetQualityColor(popular), service.GetQualityColor(strong));
        }

        [Fact]
        public void AnEntrysSmallImageIsTheSixteenPixelIconOfItsType()
        {
            var image = ImageService.GetSmallImage(new Connection { ConnectionType = ConnectionType.SSH });

            // The service must hand back the very instance that ImageManager keeps for the type's
            // integer value.
            Assert.Same(ImageManager.GetSmallImage((int)ConnectionType.SSH), image);
            Assert.Equal(16, image.ToPixbuf().Width);
        }

        [Fact]
        public void ThePortForwardExportNamesTheModeOfEachForward()
        {
            var connection = new Connection { ConnectionType = ConnectionType.PortForward, Name = "Tunnel" };
            // A dynamic forward on localhost:1080 is the one row that the export must describe.
            connection.Terminal.PortForwards.Add(new TerminalPortForward { Mode = PortForwardMode.Dynamic, Source = "localhost", SourcePort = 1080 });

            var html = HtmlExportManager.Export(new List<Connection> { connection }, "Export", new HtmlExportParameters());

            // The mode is matched through its localized enum text, so the check does not depend on
            // the interface language.
            Assert.Contains(LocalizationService.GetEnumText(PortForwardMode.Dynamic), html);
            Assert.Contains("localhost:1080", html);
        }
    }
}
