/*
 * Exports a credential entry as HTML. It opens a section with a host row, then writes either one
 * resolved credential or, for password-list credentials, one section per list item the current
 * user may see. After that it appends HTML from the credential-type descriptor that
 * CredentialTypeManager finds for the connection, adds custom rows through ExportToHtmlCustom, and
 * closes the section. Null parameters produce an empty string.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Linq;
using System.Text;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            // This opening section and the host row are kept only for non-list credentials. The
            // password-list branch clears the builder before writing its own item sections.
            HtmlExportService.WriteItemContentStart(HtmlStyleName, builder);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), builder);

            CredentialResolverConnectionTypeDescriptor descriptor;

            // Only a true SupportCredentials enters this block; otherwise just the host,
            // credential-type HTML and custom rows are written.
            if (Descriptor.SupportCredentials == true)
            {
                if (connection.Credentials.CredentialType != Daldevel.RemoteDesktopManager.CredentialResolverConnectionType.PasswordList)
                {
                    // The credential is resolved for the export mode. A null result writes no
                    // user, domain or password rows.
                    CredentialInfo credentialInfo = this.GetCredentialInfo(connection, parameters.Mode);

                    if (credentialInfo != null)
                    {
                        HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credentialInfo.UserName, builder);
                        HtmlExportService.WriteRow("Domain", UIResources.lblDomain, credentialInfo.Domain, builder);

                        // The password and mnemonic rows appear only when the export asks for
                        // connection passwords and the resolved password is non-empty. An empty
                        // password therefore hides the mnemonic row too.
                        if (parameters.IncludeConnectionPassword == true && !string.IsNullOrEmpty(credentialInfo.Password))
                        {
                            HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credentialInfo.Password, parameters, builder, !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false));
                            HtmlExportService.WriteRow("MnemonicPassword", UIResources.lblMnemonicPassword, connection.Credentials.MnemonicPassword, builder);
                        }
                    }
                }


                if (connection.Credentials.CredentialType == Daldevel.RemoteDesktopManager.CredentialResolverConnectionType.PasswordList && connection.Credentials.PasswordList != null)
                {
                    //udpate html to match what the password list does
                    builder.Clear();


                    PasswordListItem[] passwordList = null;

                    if (connection.Credentials.PasswordList != null)
                    {
                        // Administrators see the whole list. Other users see items with null or
                        // empty Roles, plus items whose roles SecurityRoleManager matches to the
                        // current user. For example, an item restricted to a role the user lacks
                        // is left out.
                        if (SecurityManager.IsAdministrator)
                        {
                            passwordList = connection.Credentials.PasswordList;
                        }
                        else
                        {
                            passwordList = connection.Credentials.PasswordList.Where(x => x.Roles == null || x.Roles.Length == 0 || SecurityRoleManager.UserHasRole(x.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName)).ToArray();
                        }
                    }

                    if (passwordList == null)
                    {
                        return string.Empty;
                    }

                    // Items are ordered by the entry's PasswordListSortPriority before rendering,
                    // so the exported order follows that setting rather than storage order.
                    passwordList = PasswordListHelper.SortPasswordListItems(passwordList.ToArray(), connection.Credentials.PasswordListSortPriority);

                    foreach (var item in passwordList)
                    {
                        // Each visible item gets its own opened and closed section. An expiration
                        // row is added only when the item's Expire is true.
                        HtmlExportService.WriteItemContentStart(HtmlStyleName, builder);
                        HtmlExportService.WriteRow("UserName", UIResources.lblUserName, item.User, builder);
                        HtmlExportService.WriteRow("Domain", UIResources.lblDomain, item.Domain, builder);
                        HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, item.Password, parameters, builder, !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false));
                        HtmlExportService.WriteRow("Description", UIResources.lblDescription, item.Description, builder, true, true);

                        if (item.Expire == true)
                        {
                            HtmlExportService.WriteRowDate("Expiration", UIResources.lblExpiration, item.ExpirationDateTime, builder, false);
                        }

                        HtmlExportService.WriteItemContentEnd(builder);
                    }
                }
            }

            //get cc from source
            descriptor = CredentialTypeManager.Find(connection);

            //write cc in html
            if (descriptor != null)
            {
                // The credential-type descriptor is looked up whether or not SupportCredentials is
                // set. Its HTML is appended only when it is non-empty.
                string showCC = descriptor.ExportToHtml(connection, parameters);

                if (!string.IsNullOrEmpty(showCC))
                {
                    builder.Append(showCC);
                }
            }

            // Custom rows come after the credential-type HTML and before the closing
            // WriteItemContentEnd.
            ExportToHtmlCustom(connection, parameters, builder);

            HtmlExportService.WriteItemContentEnd(builder);
            return builder.ToString();
        }
    }
}
