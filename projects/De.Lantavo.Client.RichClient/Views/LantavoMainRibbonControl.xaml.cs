using De.Lantavo.Client.RichClient.ViewModels;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.Views;
using De.DorraRo;
using Infragistics.Windows.Ribbon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Infragistics.Windows.DockManager;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Interaction logic for LantavoMainRibbonControl.xaml
    /// </summary>
    public partial class LantavoMainRibbonControl : XamRibbon
    {
        #region Private Members

        /// <summary>
        /// Main Ribbon control view model reference
        /// </summary>
        private readonly LantavoMainRibbonControlViewModel _mainRibbonControlViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Default ctor
        /// </summary>
        public LantavoMainRibbonControl()
        {
            InitializeComponent();

            // The view model is declared as DataContext in the XAML, so it exists only after
            // InitializeComponent. The cast yields null if the DataContext is replaced by another
            // type, which is why btnResetUI_Click guards with ?.
            this._mainRibbonControlViewModel = DataContext as LantavoMainRibbonControlViewModel;

            //By default the rightclick displays the QAT (only) menu of the ribbon.
            //In our case we have implemented a context menu for the whole application
            //which will be displayed on right button click.
            //To avoid the opening of the default context menu we need to "catch" the right button click
            //event tunneling up the visual tree and set the handled property to true to consume the event.

            //Note: Attaching to the tunneling event of this control is currently the only
            //known way to consume the @MouseRightButtonDown/@MouseRightButtonUp
            //events outside of the element that triggers the context menu.
            //Setting the e.Handled = True for the @le.MouseRightButtonDown event in the
            //ribbon root's own MouseRightButtonDown event
            //handler does not proper work.
            //Attaching the event on demand when one of the more specialized controls is initialized
            //does not work because the event the element receives is an other instance of the
            //event (and so the handle gets lost).
            //It seems that the event is queued in another event queue and fired after the
            //parent element decides: okay, it wasn't me (or something akin to this).
            //The alternative would have been to attach the event to each of the specialized controls
            //(E.g. XamRibbonTabToolbar) on their initialized event but that would be very complicated
            //because we need to check if the element on which the user clicked the mouse button is one of
            //the child ribbon controls and not just the ribbon container itself.
            MouseRightButtonUp += Own_MouseRightButtonUp;

            // This must exist before AssignMessengerTokensAndActionsToContentPanes writes into it.
            MessengerTokensAndActionsForContentPanes = new Dictionary<string, Tuple<string, Action<string>>>();

            // The rules reference named tabs, so this must stay after InitializeComponent, where
            // those fields are set.
            _tabSelectionRuleHelper = new LantavoRibbonTabSelectionRuleHelper
            (
                this,
                new LantavoRibbonTabSelectionRule("CreatorPrintQuality", ribtabiPrintSort, ribtabiPrintRgbFilter, ribtabiPrintLabFilter, ribtabiPrintCmykFilter, ribtabiPrintCmykDirect, ribtabiPrintGrayFilter, ribtabiPrintBwFilter),
                new LantavoRibbonTabSelectionRule("CreatorScanQuality",  ribtabiView, ribtabiScanColorFilter, ribtabiScanGrayFilter, ribtabiScanBwFilter),
                new LantavoRibbonTabSelectionRule("CreatorCopyQuality",  ribtabiView, ribtabiCopyColorFilter, ribtabiCopyGrayFilter, ribtabiCopyBwFilter)
            );
        }

        #endregion

        #region Messenger Action Handlers

        /// <summary>
        /// Show, hide or select a tab.
        /// </summary>
        /// <param name="message">The message that was send.</param>
        /// <param name="activeTabIndex">The index of the ContextualTabGroup that has to be selected.</param>
        /// <param name="selectContextTab">Select the context tab associated with the ContextualTabGroup</param>
        private void HandleContextTabMessage(string message, int activeTabIndex, bool selectContextTab)
        {
            if (message == "ShowTab")
            {
                for (int i = 0; i < ContextualTabGroups.Count; i++)
                {
                    // Only the group at activeTabIndex stays visible and every other group is
                    // hidden. The index refers to the XAML order of ContextualTabGroups: 0 job
                    // creator, 1 job queue, 2 job history, 3 the always hidden placeholder group.
                    ContextualTabGroups[i].IsVisible = i == activeTabIndex;
                }

                if (selectContextTab)
                {
                    // Setting SelectedTab to the last tab first is needed so that SelectNextTab
                    // moves on from the end of the regular tab list. Swapping these two lines
                    // changes which tab ends up selected.
                    ribRibbonRoot.SelectedTab = ribRibbonRoot.Tabs.LastOrDefault();
                    ribRibbonRoot.SelectNextTab();
                }
            }
            else if (message == "CollapseTab")
            {
                // This hides only the given group. An index outside ContextualTabGroups throws
                // here.
                ContextualTabGroups[activeTabIndex].IsVisible = false;
            }
        }

        /// <summary>
        /// This overload is for panes without their own contextual tabs. "ShowTab" hides every
        /// contextual group, and any other message is ignored.
        /// </summary>
        private void HandleContextTabMessage(string message)
        {
            if (message == "ShowTab")
            {
                for (int i = 0; i < ContextualTabGroups.Count; i++)
                {
                    ContextualTabGroups[i].IsVisible = false;
                }
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Prevent the display of the default context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Own_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e == null)
                return;

            var isToolSource = e.Source is IRibbonTool;
            var isQatButtonSource = e.Source is MenuToolPresenter;
            var isTabSource = e.Source is RibbonTabItem;

            // Clicks on tools, menu presenters and tab items keep their own right-click behaviour.
            // Only clicks on the ribbon background are consumed.
            if (isToolSource || isQatButtonSource || isTabSource)
            {
                return;
            }

            // Marking the event handled stops the default ribbon context menu so the
            // application-wide one can open instead.
            e.Handled = true;
        }

        private void appmiHelp_Click(object sender, RoutedEventArgs e)
        {
            // Owning the dialog by the main window keeps it tied to that window, and ShowDialog
            // blocks until it closes.
            var helpWindow = new LantavoHelpWindow
            {
                Owner = Application.Current.MainWindow,
            };

            helpWindow.ShowDialog();
        }

        private void appmiExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // The presets are imported from the file the user picks.
            var dialog = new Microsoft.Win32.OpenFileDialog { CheckFileExists = true };
            if (dialog.ShowDialog() == true)
            {
                _mainRibbonControlViewModel?.ImportPresetsCommand.Execute(dialog.FileName);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // The presets are exported into the file the user names.
            var dialog = new Microsoft.Win32.SaveFileDialog();
            if (dialog.ShowDialog() == true)
            {
                _mainRibbonControlViewModel?.ExportPresetsCommand.Execute(dialog.FileName);
            }
        }

        private void btnResetUI_Click(object sender, RoutedEventArgs e)
        {
            // true is sent together with the current interface mode. Undefined is sent when no
            // view model is available.
            Messenger.Default.Send(new Tuple<bool, LantavoUserInterfaceMode>(true, _mainRibbonControlViewModel?.UserInterfaceMode ?? LantavoUserInterfaceMode.Undefined), "ResetUI");
        }

        #endregion

        #region Content pane assiociation

        public Dictionary<string, Tuple<string, Action<string>>> MessengerTokensAndActionsForContentPanes { get; private set; }

        public void AssignMessengerTokensAndActionsToContentPanes(ContentPane paneJC, ContentPane paneJQ, ContentPane paneJH, ContentPane panePS, ContentPane paneSS, ContentPane paneRP, ContentPane paneIC)
        {
            // If any pane is missing, nothing is registered at all, not even for the panes that
            // were given.
            if (paneJC == null || paneJQ == null || paneJH == null || panePS == null || paneSS == null || paneRP == null || paneIC == null)
            {
                return;
            }

            // The indices 0, 1 and 2 must match the order of the ContextualTabGroups in the XAML.
            // Entries are keyed by pane Name, so two panes with the same Name overwrite each
            // other.
            MessengerTokensAndActionsForContentPanes[paneJC.Name] =  new Tuple<string, Action<string>>("ClientJobCreator",          msg => HandleContextTabMessage(msg, 0, false) );
            MessengerTokensAndActionsForContentPanes[paneJQ.Name] =  new Tuple<string, Action<string>>("ClientJobMonitor",          msg => HandleContextTabMessage(msg, 1, true)  );
            MessengerTokensAndActionsForContentPanes[paneJH.Name] =  new Tuple<string, Action<string>>("ClientJobHistory",          msg => HandleContextTabMessage(msg, 2, true)  );
            MessengerTokensAndActionsForContentPanes[panePS.Name] =  new Tuple<string, Action<string>>("ClientPrinterStatus",       msg => HandleContextTabMessage(msg)           );
            MessengerTokensAndActionsForContentPanes[paneSS.Name] =  new Tuple<string, Action<string>>("ClientScannerStatus",       msg => HandleContextTabMessage(msg)           );
            MessengerTokensAndActionsForContentPanes[paneRP.Name] =  new Tuple<string, Action<string>>("ClientRollPreview",          msg => HandleContextTabMessage(msg)           );
            MessengerTokensAndActionsForContentPanes[paneIC.Name] =  new Tuple<string, Action<string>>("ClientInformationContent",   msg => HandleContextTabMessage(msg)           );

            // This registers every entry currently in the dictionary with the Messenger under its
            // token, with this control as recipient.
            foreach (var pair in MessengerTokensAndActionsForContentPanes)
            {
                Messenger.Default.Register<String>(this, pair.Value.Item1, pair.Value.Item2);
            }
        }

        public void AssignCheckBoxToContentPane(ContentPane paneJC, ContentPane paneJQ, ContentPane paneJH, ContentPane panePS, ContentPane paneSS, ContentPane paneRP, ContentPane paneIC)
        {
            // As above, a single null pane leaves every checkbox unassociated.
            if (paneJC == null || paneJQ == null || paneJH == null || panePS == null || paneSS == null || paneRP == null || paneIC == null)
            {
                return;
            }

            //We don't associate the checkbox with the job creator content pane because the pane has several flyout faqs
            //  which are child windows of the pane. So we have an unusual behavior when we use the ToggleButtonTool for associating job creator pane with a checkbox.
            ContentPanesAssociatedWithCheckBoxes[paneJQ.Name] = ribchkboxPaneJobQueue;
            ContentPanesAssociatedWithCheckBoxes[paneJH.Name] = ribchkboxPaneJobHistory;
            ContentPanesAssociatedWithCheckBoxes[panePS.Name] = ribchkboxPanePrinterStatus;
            ContentPanesAssociatedWithCheckBoxes[paneSS.Name] = ribchkboxPaneScannerStatus;
            ContentPanesAssociatedWithCheckBoxes[paneRP.Name] = rollPreviewToggleButtonTool;
            ContentPanesAssociatedWithCheckBoxes[paneIC.Name] = informationPaneToggleButtonTool;
        }

        readonly Dictionary<string, ToggleButtonTool> ContentPanesAssociatedWithCheckBoxes = new Dictionary<string, ToggleButtonTool>();
        public void UpdateCheckBox(ContentPane pane, bool? isChecked)
        {
            ToggleButtonTool checkBox;

            // Panes without an entry are skipped, for example the job creator pane or a pane
            // passed in before AssignCheckBoxToContentPane ran.
            if (pane != null && ContentPanesAssociatedWithCheckBoxes.TryGetValue(pane.Name, out checkBox))
            {
                // A null isChecked means the state is read from the pane itself: checked only
                // while its Visibility is Visible.
                checkBox.IsChecked = isChecked ?? pane.Visibility == Visibility.Visible;
            }
        }

        #endregion

        #region Tab selections

        private readonly LantavoRibbonTabSelectionRuleHelper _tabSelectionRuleHelper;

        private void ribtabiAoiCopy_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A tab in the job creator group is brought to the front as soon as it becomes
            // visible. Exceptions are only traced, so a failed selection does not escape the
            // visibility change.
            try
            {
                // The handler also fires when the tab is hidden, so selection happens only on the
                // change to visible.
                if (ribtabiAoiCopy.IsVisible)
                {
                    ribRibbonRoot.SelectedTab = ribtabiAoiCopy;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }


        private void ribtabiAoiPrint_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (ribtabiAoiPrint.IsVisible)
                {
                    ribRibbonRoot.SelectedTab = ribtabiAoiPrint;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ribtabiAoiScan_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (ribtabiAoiScan.IsVisible)
                {
                    ribRibbonRoot.SelectedTab = ribtabiAoiScan;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
