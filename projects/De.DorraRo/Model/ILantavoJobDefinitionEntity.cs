namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An entity of the job definition (job item, file, page, area, panel, object, template) stored in the job database.
    /// </summary>
    public interface ILantavoJobDefinitionEntity
    {
        /// <summary>
        /// Names of the navigation properties that lead to children or owned settings, file details included.
        /// </summary>
        IEnumerable<string> NonParentNavigationPropertyNamesWithFileDetail { get; }

        /// <summary>
        /// As <see cref="NonParentNavigationPropertyNamesWithFileDetail"/>, without the file details.
        /// </summary>
        IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail { get; }

        /// <summary>
        /// Calls <paramref name="action"/> on this entity and every job definition entity below it.
        /// </summary>
        void CallOnObjectGraph(Action<ILantavoJobDefinitionEntity> action);

        /// <summary>
        /// Walks this entity and every job definition entity below it: calls <paramref name="action"/> on each entity for
        /// which <paramref name="predicate"/> holds (all if null), and <paramref name="actionOnObject"/> on each entity and
        /// each object it refers to through its non-parent navigation properties, except those <paramref name="excludeObject"/> picks.
        /// </summary>
        void CallOnObjectGraph(Action<ILantavoJobDefinitionEntity> action, Func<ILantavoJobDefinitionEntity, bool> predicate, Action<object> actionOnObject, Func<object, bool> excludeObject);

        /// <summary>
        /// Makes this entity equal to <paramref name="other"/> value-wise: values are copied, children and owned
        /// objects with the same ID are equalized in turn, new ones are taken over, and each one that is in this entity
        /// but not in <paramref name="other"/> is removed and given to <paramref name="onRemoved"/>. Parents stay.
        /// </summary>
        void ValueEqualizeTo(object other, Action<object> onRemoved);
    }
}
