/*
 * Accounting controller for scans that takes its log directory from the client settings and tracks
 * the current unit system. The constructor sets CurrentUnitSystem from LantavoConversion and
 * subscribes to its static property-changed event, so later switches between imperial and metric
 * update the value. Scan accounting itself is forwarded to the inherited DoScanAccounting, and
 * every mailbox id maps to the Working group.
 */
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using Ninject;
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Controller to  manage the accounting settings.
    /// </summary>
    public class LantavoScanAccountingManager : LantavoAccountingLogManagerBase, ILantavoScanAccountingController
    {
        [LantavoTraceEntryExit]
        [Inject]
        public LantavoScanAccountingManager(ILantavoUserAccountingProvider userAccountingProvider, ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController)
            : base(userAccountingProvider)
        {
            // This check runs after base(userAccountingProvider), so the base constructor has
            // already been given the argument by then.
            if (userAccountingProvider == null) { throw new ArgumentNullException("userAccountingProvider"); }
            if (clientSettingController == null) { throw new ArgumentNullException("clientSettingController"); }

            WorkingDirectory = clientSettingController.ClientSetting.AccountingLogDirectory;

            // The handler is attached before CurrentUnitSystem is first set.
            LantavoConversion.StaticPropertyChanged += this.LantavoConversion_StaticPropertyChanged;
            // IsImperial true gives Imperial; any other value gives Metric.
            CurrentUnitSystem = LantavoConversion.CurrentSystem.IsImperial ? LantavoUnitSystem.Imperial : LantavoUnitSystem.Metric;
        }

        private void LantavoConversion_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only CurrentSystem changes are handled; other property names are ignored.
                if (e.PropertyName == "CurrentSystem")
                {
                    this.CurrentUnitSystem = LantavoConversion.CurrentSystem.IsImperial ? LantavoUnitSystem.Imperial : LantavoUnitSystem.Metric;
                }
            }
            catch (Exception exception)
            {
                // Exceptions are traced and not rethrown, so they do not reach the code that
                // raised the static event.
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Gets the mailbox group.
        /// </summary>
        /// <param name="mailboxId">The mailbox identifier.</param>
        /// <returns>identified group</returns>
        protected override MidaNorGroup GetMailboxGroup(int mailboxId)
        {
            // Returns Working for every mailboxId.
            return MidaNorGroup.Working;
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through
        /// ILantavoScanAccountingController.
        /// </summary>
        void ILantavoScanAccountingController.DoScanAccounting(LantavoJobItem jobItem)
        {
            DoScanAccounting(jobItem);
        }
    }
}
