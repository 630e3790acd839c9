using System;
using Ninject.Syntax;

namespace De.Lantavo.Client.Common
{
	/// <summary>
	/// Provides client specific extension methods for the ninject framework.
	/// </summary>
	public static class LantavoClientNinjectExtensions
	{
		/// <summary>
		/// Bind the object this binding syntax targets to a target created using the provided action, if the provided selection-predicate evaluates to <code>true</code>.
		/// If the predicate evaluates to <code>false</code>, the provided fallback object will bind to the type this binding syntax targets.
		/// </summary>
		/// <param name="bindingToSyntax">The binding syntax to extend.</param>
		/// <param name="selector">Predicate that evaluates wether to bind to a target created by the provided action.</param>
		/// <param name="fallback">The fallback object in case the provided selection-predicate evaluates to <code>false</code>.</param>
		/// <param name="bindToTarget">Action to bind the target type to a target object.</param>
		public static void ToTarget<T>(this IBindingToSyntax<T> bindingToSyntax, Func<Type, bool> selector, T fallback, Action<IBindingToSyntax<T>> bindToTarget)
		{
			if (bindingToSyntax == null)
			{
				throw new ArgumentNullException("bindingToSyntax");
			}

			if (selector == null)
			{
				throw new ArgumentNullException("selector");
			}

			// The selector runs once, with typeof(T), when the binding is declared, so the choice
			// between target and fallback is fixed then and is not re-evaluated per resolution.
			bindingToSyntax.ToTarget(selector(typeof(T)), fallback, bindToTarget);
		}

		/// <summary>
		/// Either bindToTarget configures the binding or the fallback is bound; the binding is
		/// never left unconfigured. bindToTarget is required even when the fallback is used.
		/// </summary>
		public static void ToTarget<T>(this IBindingToSyntax<T> bindingToSyntax, bool selector, T fallback, Action<IBindingToSyntax<T>> bindToTarget)
		{
			if (bindingToSyntax == null)
			{
				throw new ArgumentNullException("bindingToSyntax");
			}

			if (bindToTarget == null)
			{
				throw new ArgumentNullException("bindToTarget");
			}

			if (selector)
			{
				bindToTarget(bindingToSyntax);
				return;
			}

			// Bound as a constant, so every resolution of T returns this same fallback instance.
			bindingToSyntax.ToConstant(fallback);
		}
	}
}
