namespace De.DorraRo
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Names of members, taken from expressions so that they follow renames.
    /// </summary>
    public static class LantavoIdHelper
    {
        /// <summary>
        /// The name of the property <paramref name="expression"/> reads (e.g. <c>x =&gt; x.Errors</c>: "Errors"),
        /// or an empty string if it reads none.
        /// </summary>
        public static string GetPropertyNameOrEmpty<T>(Expression<Func<T, object>> expression)
        {
            var body = expression != null ? expression.Body : null;
            var unary = body as UnaryExpression;
            if (unary != null && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            var member = body as MemberExpression;
            return member != null ? member.Member.Name : string.Empty;
        }
    }
}
