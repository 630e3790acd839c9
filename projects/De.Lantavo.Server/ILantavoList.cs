/*
 * Declares an internal list with a Locked flag, element lookup by id or by index with a default,
 * add and update calls that return a bool, and a change event.
 */
using De.DorraRo.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    internal interface ILantavoList<T> where T : ILantavoListEntry
    {
        bool Locked
        {
            get;
            set;
        }

        IList<T> List
        {
            get;
        }

        T GetListElement(int id);

        T GetListElementOrDefault(int index);

        event EventHandler<EventArgs> ListChanged;

        bool AddListEntry(T listEntry);

        bool UpdateListEntry(T listEntry);
    }
}
