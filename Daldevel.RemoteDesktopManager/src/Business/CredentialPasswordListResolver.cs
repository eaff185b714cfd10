/*
 * Picks one entry from a credential's embedded password list and returns its user, domain,
 * password and description. Non-administrators only see entries with no roles, or with a role they
 * hold. When no item ID is stored, a handler of the static GetPresetPasswordListItem event may
 * supply the entry, and otherwise a selection dialog is shown. A cancelled dialog, a missing entry
 * or an expired entry raises UserCancelConnectionException to the caller, while other errors show
 * a generic message and return false.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.Kernel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CredentialPasswordListResolver : CredentialResolver
    {
        /// <summary>
        /// GetPresetPasswordListItem lets other code supply an entry without a dialog. With no
        /// handler, or a handler that returns null, the dialog is shown instead.
        /// </summary>
        public delegate PasswordListItem OnGetPresetPasswordListItem(CredentialsConnection credentialConnection);

        public static event OnGetPresetPasswordListItem GetPresetPasswordListItem;

        public CredentialPasswordListResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                var credentialConnection = credConnection.Credentials;

                IEnumerable<PasswordListItem> list;

                if (SecurityManager.IsAdministrator)
                {
                    list = credentialConnection.PasswordList;
                }
                else
                {
                    // The role filter is lazy: it runs when the list is enumerated, by the dialog
                    // or by FirstOrDefault, not here.
                    list = credentialConnection.PasswordList.Where(x => x.Roles == null || x.Roles.Length == 0 || SecurityRoleManager.UserHasRole(x.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName));
                }

                if (list == null)
                {
                    LogManager.LogDebug("No passwords found", DebugLevel.High);
                    throw new UserCancelConnectionException();
                }

                // Outside External mode, false is returned before any entry is chosen.
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                PasswordListItem item;
                if (string.IsNullOrEmpty(credentialConnection.PasswordListItemId))
                {
                    item = DoGetPresetPasswordListItem(credentialConnection);
                    if (item == null)
                    {
                        var result = UIService.ShowSelectPasswordListEntry(list);

                        if (result.Canceled)
                        {
                            throw new UserCancelConnectionException();
                        }

                        item = result.Result;
                    }
                }
                else
                {
                    // A stored ID that matches no visible entry, including one hidden by the role
                    // filter, gives null and cancels the connection below.
                    item = list.FirstOrDefault(x => x.Id == credentialConnection.PasswordListItemId);
                }

                if (item == null)
                {
                    throw new UserCancelConnectionException();
                }
                
                // Expiry is compared against local time. An expired entry shows a warning and
                // cancels.
                if (item.Expire && DateTime.Now > item.ExpirationDateTime)
                {
                    UIService.ShowWarningMessage(MsgResources.ThisEntryIsExpired,false);
                    throw new UserCancelConnectionException();
                }
                

                this.UserName = item.User;
                this.Domain = item.Domain;
                this.Password = item.Password;

                this.Description = item.Description;
                // With no description, the user name is used as the description.
                if (string.IsNullOrEmpty(item.Description))
                {
                    this.Description = item.User;
                }

                return true;
            }
            catch(Exception exception)
            {
                // User cancellations are rethrown unchanged so the connection stops; only other
                // exceptions are swallowed here.
                if (exception is UserCancelConnectionException)
                    throw;

                this.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(exception);
            }

            return false;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            // Storing the value as the item ID makes Execute look the entry up directly instead of
            // prompting.
            credentialConnection.PasswordListItemId = value;
        }

        protected static PasswordListItem DoGetPresetPasswordListItem(CredentialsConnection credentialconnection)
        {
            return GetPresetPasswordListItem?.Invoke(credentialconnection);
        }
    }
}
