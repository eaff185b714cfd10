using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Common;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public partial class UIService
    {
        /// <summary>
        /// Asks the master password of the LastPass account.
        /// </summary>
        public static LastPassLoginResult ShowLastPassLogin(string accountName)
        {
            var password = ShowLoginPassword(string.Format(MsgResources.EnterTheLastPassPasswordOfX, accountName));
            return new LastPassLoginResult(password == null, password);
        }

        /// <summary>
        /// Asks the passcode of the second factor named by mode; showRememberThisDevice is
        /// whether the device may be trusted (the trust itself is the option
        /// LastPassTwoFactorTrustMode).
        /// </summary>
        public static PasswordManagerAccessPasscodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice)
        {
            var passcode = ShowLoginPassword(string.Format(MsgResources.EnterThePasscodeOfX, mode));
            return new PasswordManagerAccessPasscodeResult(passcode == null, passcode);
        }

        /// <summary>
        /// Tells the user to approve the sign-in out of band (mfaOption: in the authenticator
        /// program, by Duo, by e-mail), or to give its passcode; an empty passcode waits for the
        /// approval.
        /// </summary>
        public static PasswordManagerAccessPasscodeResult ShowPasswordManagerAccessOOB2FA(string mfaOption)
        {
            var passcode = ShowLoginPassword(string.Format(MsgResources.ApproveTheSignInWithXOrEnterItsPasscode, mfaOption));
            return new PasswordManagerAccessPasscodeResult(passcode == null, passcode);
        }

        /// <summary>
        /// Lets the user pick a Duo device and the way to confirm with it, among the ways the
        /// device offers and the caller allows (push, phone call, passcode).
        /// </summary>
        public static PasswordManagerAccessDuoResult ShowPasswordManagerAccessDuo2FA(DuoDevice[] devices, bool allowPush, bool allowCall, bool allowPasscode)
        {
            var choices = new List<(DuoDevice Device, DuoFactor Factor)>();
            foreach (var device in devices ?? new DuoDevice[0])
            {
                foreach (var factor in device.Factors ?? new DuoFactor[0])
                {
                    if ((factor == DuoFactor.Push && allowPush) || (factor == DuoFactor.Call && allowCall) || (factor == DuoFactor.Passcode && allowPasscode))
                    {
                        choices.Add((device, factor));
                    }
                }
            }

            var texts = choices.ConvertAll(c => string.Format("{0} - {1}", c.Device.Name, c.Factor)).ToArray();
            var index = choices.Count == 0 ? -1 : ShowSelectListItem(BusinessResources.LastPassTwoFactorAuthenticationType_Duo, texts);
            return index < 0
                ? new PasswordManagerAccessDuoResult(true, null, DuoFactor.Push)
                : new PasswordManagerAccessDuoResult(false, choices[index].Device, choices[index].Factor);
        }
    }
}
