/*
 * Authentication condition that checks the supplied credential against the user record. A hardware
 * token is compared with the card number. Otherwise the value is verified against the stored
 * server secret, either as a password or as a session token.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server.AuthenticationConditions
{
    public class LantavoPasswordValidCondition : ILantavoAuthenticationCondition<LantavoUser>
    {
        #region ILantavoAuthenticationCondition<LantavoUser>

        public bool IsConditionSatisfied(LantavoUser obj, ILantavoAuthenticationContext context)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var isSatisfied = false;

            // Card login requires the user to allow it and to have a non-empty card number that
            // equals the supplied password exactly.
            if (context.Credential.PasswordIsHardwareToken)
            {
                isSatisfied = obj.AllowAuthenticateByCard && !String.IsNullOrEmpty(obj.CardNumber) && obj.CardNumber == context.Credential.Password;
            }
            else
            {
                isSatisfied = LantavoNewTools.CheckSecret(obj.ServerAuthenticationSecret, obj.ServerAuthenticationSalt, context.Credential.Password);
                // The token check runs only when the plain secret check fails, because ||
                // short-circuits.
                isSatisfied = isSatisfied || LantavoNewTools.CheckToken(context.Credential.Token, context.Credential.SessionSalt,
                    context.Credential.SessionSalt2, obj.ServerAuthenticationSecret);
            }

            return isSatisfied;
        }

        #endregion
    }
}
