using System;
using System.Linq.Expressions;
using System.Windows;

namespace De.DorraRo
{
    /// <summary>
    /// Helpers for the WPF views: dependency properties registered by the name of their CLR property.
    /// </summary>
    public static class LantavoXamlTools
    {
        /// <summary>
        /// Registers a dependency property of <typeparamref name="TOwner"/> named like the given property, with its
        /// default value; it binds two-way by default when asked.
        /// </summary>
        public static DependencyProperty RegisterDependencyProperty<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, bool bindsTwoWayByDefault = false)
            where TOwner : DependencyObject
        {
            var member = property.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", nameof(property));
            }

            var options = bindsTwoWayByDefault ? FrameworkPropertyMetadataOptions.BindsTwoWayByDefault : FrameworkPropertyMetadataOptions.None;
            return DependencyProperty.Register(member.Member.Name, typeof(TValue), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue, options));
        }
    }
}
