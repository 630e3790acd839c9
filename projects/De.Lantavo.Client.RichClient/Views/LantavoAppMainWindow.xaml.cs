/*
 * Code-behind for the main window: it wires the ribbon control to seven docked content panes,
 * builds a layout persistor that also stores the selected app-mode tab and the theme, and connects
 * both through the default messenger. The constructor registers for reset, theme, preset-editor
 * and pane-visibility messages, while the persistor's events send out pane-visibility,
 * enhanced-preview and theme messages in turn. The pane focus and closing handlers look up each
 * pane's messenger token by pane name in the ribbon's map, which the constructor fills first. The
 * persistor must exist before the first theme call, and the loaded message is sent only after
 * every registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DockManager;

using Ninject;

using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.RichClient.ViewModels;

using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    ///     Interaction logic for LantavoAppMainWindow.xaml
    /// </summary>
    public partial class LantavoAppMainWindow
    {
        private const int _horizontalDistance = 100;
        private const int _verticalDistance = 100;
        /// <summary>
        /// Created in the constructor and used afterwards by the reset, theme and persistence
        /// callbacks, so those callbacks need the constructor to have finished.
        /// </summary>
        private LantavoWindowLayoutPersistor _layoutPersistor;

        public LantavoAppMainWindow()
        {
            InitializeComponent();

            // Fills the ribbon's token map keyed by pane name; the closing and focus handlers
            // index it by the sender's name, so they expect the pane that raised the event to be
            // one of these seven.
            uctrMainRibbonControl.AssignMessengerTokensAndActionsToContentPanes(conpJobCreator,
                                                                                conpJobQueue,
                                                                                conpJobHistory,
                                                                                conpPrinterStatus,
                                                                                conpScannerStatus,
                                                                                conpRollPreview,
                                                                                conpInformationContent);

            // Binds a ribbon check box to each of the same panes so later UpdateCheckBox calls can
            // find the box for a pane.
            uctrMainRibbonControl.AssignCheckBoxToContentPane(conpJobCreator,
                                                              conpJobQueue,
                                                              conpJobHistory,
                                                              conpPrinterStatus,
                                                              conpScannerStatus,
                                                              conpRollPreview,
                                                              conpInformationContent);

            // The key "appModeTab" maps to a getter/setter pair, so the persistor can save the
            // selected app-mode tab as its name and later restore it from that string.
            Dictionary<string, Tuple<Func<string>, Action<string>>> specialPersistableProperties =
                new Dictionary<string, Tuple<Func<string>, Action<string>>>()
                {
                    {
                        "appModeTab",
                        new Tuple<Func<string>, Action<string>>(GetSelectedAppModeTabItemName,
                                                                SetSelectedAppModeTabItemByName)
                    }
                };

            _layoutPersistor = new LantavoWindowLayoutPersistor(this, specialPersistableProperties);
            // Subscribed before UpdateAndSendTheme below, so a theme change made there already
            // reaches LayoutPersistor_PropertyChanged and is sent on.
            _layoutPersistor.PropertyChanged += LayoutPersistor_PropertyChanged;
            _layoutPersistor.OperationExecuted += LayoutPersistor_OperationExecuted;
            // If the persisted theme already equals this identifier it is sent directly; otherwise
            // the property is set and the PropertyChanged handler does the sending.
            UpdateAndSendTheme("DORRELOR");

            ContentRendered += (sender, e) =>
                               {
                                   // Runs on every ContentRendered; when the portable tools
                                   // classify the current server type as standalone, the view
                                   // model reassigns it.
                                   if (LantavoNewToolsPortable.IsStandalone(LantavoViewModelLocator.ImageProUiViewModelStatic.ServerType))
                                   {
                                       LantavoViewModelLocator.ImageProUiViewModelStatic.ReassignServerType();
                                   }
                               };

            // The final false asks MvvmLight to deliver only messages of exactly this type, not
            // derived types; the same holds for the other registrations.
            Messenger.Default
                     .Register<Tuple<bool, LantavoUserInterfaceMode>>(this,
                                                                  "ResetUI",
                                                                  ResetUI,
                                                                  false);
            Messenger.Default
                     .Register<string>(this,
                                       "PersistTheme",
                                       PersistTheme,
                                       false);
            Messenger.Default
                     .Register<Type>(this,
                                     "OpenPresetAdministration",
                                     OpenPresetAdministration,
                                     false);
            // Registered without a token, so it receives the untokened visibility messages,
            // including those LayoutPersistor_OperationExecuted sends.
            Messenger.Default
                .Register<LantavoContentPaneVisibilityMessageObject>(this,
                                                                  ShowContentPane,
                                                                  false);
            // Sent last, once every registration above is in place.
            Messenger.Default
                     .Send<LantavoMainWindowLoadedMessageObject>(new LantavoMainWindowLoadedMessageObject());
        }

        private void ShowContentPane(LantavoContentPaneVisibilityMessageObject messageObject)
        {

            // Only hide requests act; null messages and show requests (such as the ones sent after
            // a layout load) are ignored.
            if (messageObject != null && messageObject.Visibility == false)
            {
                // Ordinal comparison, so only the exact pane names "conpJobQueue" and
                // "conpJobHistory" match.
                if ((string.Compare(messageObject.PaneName, "conpJobQueue", StringComparison.Ordinal) == 0) ||
                    (string.Compare(messageObject.PaneName, "conpJobHistory", StringComparison.Ordinal) == 0))
                {
                    ContentPane pane = dmanMainDocking.FindName(messageObject.PaneName) as ContentPane;
                    if (pane != null)
                    {
                        TabGroupPane tabGroupPane = pane.Parent as TabGroupPane;
                        // Acts only when the pane being hidden is the selected tab of its group;
                        // selecting the job creator, if it is visible, stops the group from
                        // staying on a hidden pane.
                        if (tabGroupPane != null && tabGroupPane.SelectedItem == pane)
                        {
                            ContentPane jobCreatorTabPane = dmanMainDocking.FindName("conpJobCreator") as ContentPane;
                            if (jobCreatorTabPane != null && jobCreatorTabPane.Visibility == Visibility.Visible)
                            {
                                SelectContentPane(jobCreatorTabPane);
                            }
                        }
                    }

                }

            }
        }


        private void ResetUI(Tuple<bool, LantavoUserInterfaceMode> message)
        {
            // Item1 and Item2 are passed to the persistor unchanged.
            _layoutPersistor.ResetLayout(message.Item1, message.Item2);
        }

        private void PersistTheme(string message)
        {
            UpdateTheme(message);
        }

        private void LayoutPersistor_PropertyChanged(object sender,
                                                     System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only ThemeIdentifier changes matter; every other property name falls through the
                // switch without effect.
                switch (e.PropertyName)
                {
                    case "ThemeIdentifier":
                        SendTheme(_layoutPersistor.ThemeIdentifier);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed, so a failing theme message does not
                // propagate back into the persistor's property setter.
                LantavoTracer.TraceException(ex);
            }
        }

        private void LayoutPersistor_OperationExecuted(object sender,
                                                       LantavoWindowLayoutPersistorOperationEventArgs e)
        {
            try
            {
                // After a load, job history and job queue are announced as visible, in that order.
                if (e.LoadOperation)
                {
                    Messenger.Default
                             .Send<LantavoContentPaneVisibilityMessageObject>(new LantavoContentPaneVisibilityMessageObject("conpJobHistory",
                                                                                                                    true));

                    Messenger.Default
                             .Send<LantavoContentPaneVisibilityMessageObject>(new LantavoContentPaneVisibilityMessageObject("conpJobQueue",
                                                                                                                    true));

                    // A reset additionally turns the enhanced preview on for the Print, Scan, Copy
                    // and Rename modes.
                    if (e.IsReset)
                    {
                        Messenger.Default.Send<LantavoEnhancedPreviewVisibilityMessageObject>(new LantavoEnhancedPreviewVisibilityMessageObject("Print", true));
                        Messenger.Default.Send<LantavoEnhancedPreviewVisibilityMessageObject>(new LantavoEnhancedPreviewVisibilityMessageObject("Scan", true));
                        Messenger.Default.Send<LantavoEnhancedPreviewVisibilityMessageObject>(new LantavoEnhancedPreviewVisibilityMessageObject("Copy", true));
                        Messenger.Default.Send<LantavoEnhancedPreviewVisibilityMessageObject>(new LantavoEnhancedPreviewVisibilityMessageObject("Rename", true));
                    }
                }

                // Runs for both load and save operations, passing null for every pane known to the
                // dock manager.
                IEnumerable<ContentPane> allContentPanes = dmanMainDocking.GetPanes(PaneNavigationOrder.None);
                foreach (var contentPane in allContentPanes)
                {
                    // We want to reset the check boxes which actually do not control an visible (and open) tab (all other check boxes will be retained);
                    // At this point we have to force the CheckBox to be reset;
                    this.uctrMainRibbonControl.UpdateCheckBox(contentPane, null);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void contentPane_Closing(object sender,
                                         Infragistics.Windows.DockManager.Events.PaneClosingEventArgs e)
        {
                ContentPane cp = sender as ContentPane;
                // Unchecks the pane's ribbon check box, then sends "CollapseTab" with the first
                // item of that pane's token entry.
                uctrMainRibbonControl.UpdateCheckBox(cp, false);

                Messenger.Default.Send<string>("CollapseTab", uctrMainRibbonControl.MessengerTokensAndActionsForContentPanes[cp.Name].Item1);
        }

        private void contentpane_IsKeyboardFocusWithinChanged(object sender,
                                                              DependencyPropertyChangedEventArgs e)
        {

            bool isNewFocus = (bool) e.NewValue;

            // Losing focus is ignored; only gaining focus chooses a ribbon tab.
            if (isNewFocus)
            {
                ContentPane focusedPane = sender as ContentPane;

                IEnumerable<ContentPane> allContentPanes = dmanMainDocking?.GetPanes(PaneNavigationOrder.None);
                // With no dock manager there are no panes to inspect, and the focused pane is
                // treated as if only floating panes existed.
                bool onlyFloatingContentPanesAreAvailable = allContentPanes != null ? allContentPanes.All(x => x.PaneLocation == PaneLocation.Floating) : true;
                // The focused pane wins if it is visible and either docked or everything is
                // floating; otherwise the first visible docked pane is used. Example: focus enters
                // a floating pane while a visible docked pane exists, so the docked pane's token
                // is sent instead.
                ContentPane preferedPaneToUse = (focusedPane.PaneLocation != PaneLocation.Floating || onlyFloatingContentPanesAreAvailable) && focusedPane.Visibility == Visibility.Visible
                                                    ? focusedPane
                                                    : allContentPanes?.FirstOrDefault(p => p != null &&
                                                                                           p.PaneLocation != PaneLocation.Floating &&
                                                                                           p.Visibility == Visibility.Visible);

                // If no pane qualifies, no "ShowTab" message is sent.
                if (preferedPaneToUse != null)
                {
                    Messenger.Default.Send("ShowTab", uctrMainRibbonControl.MessengerTokensAndActionsForContentPanes[preferedPaneToUse.Name].Item1);
                }

            }
        }

       



        private void PrintTab_Selected(object sender, RoutedEventArgs e)
        {
            // Print and Scan share the same ribbon home tab; Copy and Rename each have their own.
            uctrMainRibbonControl.SelectedTab = uctrMainRibbonControl.ribtabiHome;
        }

        private void ScanTab_Selected(object sender, RoutedEventArgs e)
        {
            uctrMainRibbonControl.SelectedTab = uctrMainRibbonControl.ribtabiHome;
        }

        private void CopyTab_Selected(object sender, RoutedEventArgs e)
        {
            uctrMainRibbonControl.SelectedTab = uctrMainRibbonControl.ribtabiHomeForCopy;
        }

        private void RenameTab_Selected(object sender, RoutedEventArgs e)
        {
            uctrMainRibbonControl.SelectedTab = uctrMainRibbonControl.ribtabiHomeForRename;
        }

        /// <summary>
        /// Opens the editor of the presets of the type the main ribbon asks for: the template editor for templates.
        /// </summary>
        private void OpenPresetAdministration(Type listEntryType)
        {
            // Every other type is ignored; the template editor opens as a modal dialog owned by
            // this window.
            if (listEntryType == typeof(LantavoJobTemplateSubset))
            {
                new LantavoJobTemplateEditorWindow { Owner = this }.ShowDialog();
            }
        }

        internal void ShowJobCreator()
        {
            // Makes the job creator visible and selects it in its tab group; if no single pane has
            // that name, nothing happens.
            ShowContentPaneByName("conpJobCreator");
        }

        private static void SelectContentPane(ContentPane contentPane)
        {
            // Panes not hosted in a TabGroupPane, such as floating ones, cannot be selected this
            // way and are left unchanged.
            TabGroupPane tabGroupPane = contentPane.Parent as TabGroupPane;
            if (tabGroupPane != null)
            {
                tabGroupPane.SelectedItem = contentPane;
            }
        }

        private void ShowContentPaneByName(string name)
        {
            ContentPane contentPane = GetContentPaneByName(name);

            if (contentPane != null)
            {
                contentPane.Visibility = Visibility.Visible;
                SelectContentPane(contentPane);
            }
        }

        private ContentPane GetContentPaneByName(string name)
        {
            try
            {
                // Single throws InvalidOperationException for zero matches or several; that is
                // traced and null is returned, and callers treat null as nothing to do.
                return dmanMainDocking.GetPanes(PaneNavigationOrder.None).Single(p => p.Name == name);
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceThisCannotHappen("No or more than one pane has name '{0}'.", name);
                return null;
            }
        }

        private void UpdateAndSendTheme(string themeIdentifier)
        {
            if (_layoutPersistor.ThemeIdentifier == themeIdentifier)
            {
                // Equal identifiers are sent directly; assigning an equal value might not raise
                // PropertyChanged, and the window relies on that event in the other branch.
                SendTheme(themeIdentifier);
            }
            else
            {
                UpdateTheme(themeIdentifier);
            }
        }

        private void UpdateTheme(string themeIdentifier)
        {
            // Sending happens through LayoutPersistor_PropertyChanged, not here.
            _layoutPersistor.ThemeIdentifier = themeIdentifier;
        }

        private static void SendTheme(string themeIdentifier)
        {
            // "DisplayTheme" is the token listeners use to receive the identifier.
            Messenger.Default.Send(themeIdentifier,
                                   "DisplayTheme");
        }

        private string GetSelectedAppModeTabItemName()
        {
            // Returns null when nothing is selected or the selection is not a TabItem, so the
            // persistor then stores null.
            return (appModeTabControl.SelectedItem as TabItem)?.Name;
        }

        private void SetSelectedAppModeTabItemByName(string name)
        {
            // A saved tab is restored only when the server type is ImagePro and the selected
            // connection is not working offline; otherwise the reason is traced.
            if (LantavoViewModelLocator.ImageProUiViewModelStatic.ServerType == LantavoServerType.ImagePro &&
                LantavoViewModelLocator.ServerConnectionViewModelStatic.SelectedConnectionSetting.WorkingOffline == false)
            {
                TabItem persistedTabItem = appModeTabControl.Items
                                                            .OfType<TabItem>()
                                                            .FirstOrDefault(x => x.Name == name);
                // The tab must exist, be enabled and be visible; a missing name leaves
                // persistedTabItem null and falls to the next branch.
                if (persistedTabItem != null && persistedTabItem.IsEnabled && persistedTabItem.Visibility == Visibility.Visible)
                {
                    LantavoTracer.TraceInfo("Selecting persisted tab '{0}'.", name);

                    appModeTabControl.SelectedItem = persistedTabItem;
                }
                else if (appModeTabControl.SelectedItem != persistedTabItem)
                {
                    LantavoTracer.TraceInfo("Not selecting persisted tab '{0}'; reason: enabled={1}, visible={2}.",
                                        name,
                                        persistedTabItem?.IsEnabled,
                                        persistedTabItem != null && persistedTabItem.Visibility == Visibility.Visible);

                }
            }
            else
            {
                LantavoTracer.TraceInfo("Not selecting persisted tab '{0}'; reason: ServerType={1}, WorkingOffline={2}.", name, LantavoViewModelLocator.ImageProUiViewModelStatic.ServerType, LantavoViewModelLocator.ServerConnectionViewModelStatic.SelectedConnectionSetting?.WorkingOffline);
            }
        }

    }
}
