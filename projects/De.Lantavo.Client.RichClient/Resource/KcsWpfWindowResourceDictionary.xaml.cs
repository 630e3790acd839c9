/*
 * Handles the caption buttons and the drag area of a shared window template. Each handler finds
 * its window through the sender's TemplatedParent and then closes, minimizes, drags, or toggles it
 * between maximized and normal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.RichClient.Resource
{
    /// <summary>
    /// Represents the resource dictionary of the application windows
    /// </summary>
    public partial class KcsWpfWindowResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KcsWpfWindowResourceDictionary"/> class. 
        /// </summary>
        public KcsWpfWindowResourceDictionary()
        {
            InitializeComponent();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The sender must sit directly in a Window's template. A null TemplatedParent casts to
            // null and is skipped below, but a parent of another type makes the cast throw.
            Window currentWindow = (Window)((FrameworkElement)sender).TemplatedParent;
            if (currentWindow != null)
            {
                currentWindow.Close();
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Window currentWindow = (Window)((FrameworkElement)sender).TemplatedParent;


            if (currentWindow != null)
            {
                // Only Normal goes to Maximized. Maximized and Minimized both return to Normal.
                if (currentWindow.WindowState == WindowState.Normal)
                {
                    currentWindow.WindowState = WindowState.Maximized;
                }
                else
                {
                    currentWindow.WindowState = WindowState.Normal;
                }
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Window currentWindow = (Window)((FrameworkElement)sender).TemplatedParent;
            if (currentWindow != null)
            {
                currentWindow.WindowState = WindowState.Minimized;
            }
        }

        private void WindowBorderButtonGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window currentWindow = (Window)((FrameworkElement)sender).TemplatedParent;
            if (currentWindow != null)
            {
                // DragMove needs the left mouse button to be held down. Wiring this handler to
                // MouseLeftButtonDown meets that, so another event could make it throw.
                currentWindow.DragMove();
            }
        }
    }
}
