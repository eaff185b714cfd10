/*
 * Supplies the OpenID Connect login settings and builds the web API clients used to reach the
 * cloud service. GetLoginParameters picks the staging settings only on a development computer
 * whose configured RDMO URL contains the staging host; otherwise it picks production.
 * CreateAuthenticationContext pairs those settings with the authentication window from the Lucid
 * service. The hub importer also calls GetLoginParameters, so its token context uses the same
 * authority and client ID choice as the interactive login.
 */
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Server.ApiWrapper.Models;
using IdentityModel.Client;
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CloudManager
    {
		/// <summary>
		/// The setters are internal, so code outside this assembly can read these settings but
		/// cannot change them.
		/// </summary>
		public class DaldevelLoginAuthenticationParameters
		{
            public String Authority { get; internal set; }
            public String ClientID { get; internal set; }
            public String RedirectUri { get; internal set; }
            public String[] Scope { get; internal set; }
        }

        /// <summary>
        /// The window and the parameters are fetched separately and passed in the constructor's
        /// order: authority, redirect URI, client ID, then scopes.
        /// </summary>
        public static DaldevelAuthenticationContext CreateAuthenticationContext()
        {
            var browser = ServicesManager.LucidService.GetLucidAuthenticationWindow();
            var parameters = GetLoginParameters();

            return new DaldevelAuthenticationContext(browser, parameters.Authority, parameters.RedirectUri, parameters.ClientID, parameters.Scope);
        }

        public static DaldevelLoginAuthenticationParameters GetLoginParameters()
        {
            // Both conditions are required. A development computer pointed at production still
            // gets production settings, and so does any other computer whose URL names staging.
            if (SystemManager.IsDevelopmentComputer && OptionManager.Options.RDMOUrl.Contains("cloud.vendor-staging.example"))
            {
                return CreateDaldevelLoginStagingParameters();
            }
            else
            {
                return CreateDaldevelLoginProductionParameters();
            }
        }

        /// <summary>
        /// Both overloads build the same client and differ only in the data source type they
        /// accept. Each sets InitialUserName on the new client.
        /// </summary>
        public static RDMOWebApiClient CreateWebClient(ICloudDataSource dataSource, string userName)
        {
            return new RDMOWebApiClient(dataSource) { InitialUserName = userName };
        }

        public static RDMOWebApiClient CreateWebClient(Business.DataSources.RDMOConnectionDataSource dataSource, string userName)
        {
            return new RDMOWebApiClient(dataSource) { InitialUserName = userName };
        }

        /// <summary>
        /// Production and staging differ only in authority and client ID; the redirect URI and the
        /// scopes are the same. The offline_access scope asks the provider for a refresh token,
        /// which the hub importer later copies into its token context.
        /// </summary>
        private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginProductionParameters()
        {
            return new DaldevelLoginAuthenticationParameters()
            {
                Authority = "https://login.vendor.example",
                ClientID = "YOUR_PRODUCTION_CLIENT_ID",
                RedirectUri = "https://login.vendor.example/op/success",
                Scope = new[] { "openid", "profile", "email", "hub", "offline_access" }
            };
        }

        private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginStagingParameters()
        {
            return new DaldevelLoginAuthenticationParameters()
            {
                Authority = "https://login.vendor-staging.example",
                ClientID = "YOUR_STAGING_CLIENT_ID",
                RedirectUri = "https://login.vendor.example/op/success",
                Scope = new[] { "openid", "profile", "email", "hub", "offline_access" }
            };
        }
    }
}
