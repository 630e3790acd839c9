using System;
using System.Linq;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides an <see cref="LantavoPageSize"/> cache.
    /// </summary>
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
    {
        /// <summary>
        /// Finalizes the object's initialization.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the object is already disposed.</exception>
        /// <exception cref="InvalidOperationException">If the object is already fully initialized, or if
        /// no list of any type is set yet.</exception>
        protected override void FinalizeInitialization()
        {
            // The base list setup has to run first, because it fills SystemUserList; hiding before
            // it would find nothing to hide.
            base.FinalizeInitialization();

            // hide groups...
            foreach (var o in SystemUserList.InnerList.Where(x => x.GroupId == 1))
            {
                o.IsVisible = false;
            }
        }
    }
}
