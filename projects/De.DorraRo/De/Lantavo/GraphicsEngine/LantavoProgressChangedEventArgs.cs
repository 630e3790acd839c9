/*
 * Carries one progress value to event handlers; the value is fixed once the object is built.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    [Serializable]
    public class LantavoProgressChangedEventArgs : EventArgs
    {
        public double Progress { get; private set; }

        /// <summary>
        /// Stores the given value without any range check.
        /// </summary>
        public LantavoProgressChangedEventArgs(double progress)
        {
            this.Progress = progress;
        }
    }
}
