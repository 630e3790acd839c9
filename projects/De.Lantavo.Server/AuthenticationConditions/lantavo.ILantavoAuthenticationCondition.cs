/*
 * Generic check of whether an object meets an authentication condition in a given context.
 */
namespace De.Lantavo.Server.AuthenticationConditions
{
    public interface ILantavoAuthenticationCondition<T>
    {
        bool IsConditionSatisfied(T obj, ILantavoAuthenticationContext context);
    }
}
