/*
 * Authentication condition that lets a user through only while the user record carries neither
 * deletion marker.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server.AuthenticationConditions
{
    public class LantavoNotMarkedAsDeletedCondition : ILantavoAuthenticationCondition<LantavoUser>
    {
        #region ILantavoAuthenticationCondition<LantavoUser>

        public bool IsConditionSatisfied(LantavoUser obj, ILantavoAuthenticationContext context)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // A set DeletedAt alone rejects the user, even when IsDeleted is false; the context is
            // not consulted.
            return !obj.DeletedAt.HasValue && !obj.IsDeleted;
        }

        #endregion
    }
}
