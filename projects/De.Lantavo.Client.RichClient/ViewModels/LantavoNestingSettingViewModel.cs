/*
 * Mirrors the current job item's print-setting nesting mode as a nullable DoNest flag for binding,
 * in both directions. Setting DoNest to true or false writes NestLikeDocuments or DoNotNest into
 * the job's print setting, while null leaves the mode untouched. In the other direction,
 * RegisterJobItem subscribes to the print setting's PropertyChanged, and either a NestingMode
 * change or a job switch runs UpdateDoNest to rebuild the flag. UnregisterJobItem removes that
 * handler, so a job that is no longer current stops driving the flag.
 */
using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Nesting")]
    public class LantavoNestingSettingViewModel : LantavoJobAwareViewModelBase
    {
        public const string DoNestPropertyName = "DoNest";
        /// <summary>
        /// Null stands for no current job or the Default nesting mode.
        /// </summary>
        private bool? _doNest;

        public bool? DoNest
        {
            get
            {
                return _doNest;
            }
            set
            {
                // Equal values do nothing, so setting the flag again from an unchanged mode
                // neither rewrites the print setting nor raises a change.
                if (value != _doNest)
                {
                    _doNest = value;
                    if (CurrentJobItem != null)
                    {
                        if (_doNest.HasValue && _doNest.Value)
                        {
                            CurrentJobItem.PrintSetting.NestingMode = LantavoNestMode.NestLikeDocuments;
                        }
                        else if (_doNest.HasValue && _doNest.Value == false)
                        {
                            CurrentJobItem.PrintSetting.NestingMode = LantavoNestMode.DoNotNest;
                        }
                    }
                    RaisePropertyChanged(DoNestPropertyName);
                }
            }
        }

        public LantavoNestingSettingViewModel(ILantavoJobItemsController jobItemsController)
            : base(jobItemsController)
        {    
        }

        void PrintSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Exceptions are traced rather than rethrown, so a failure here does not reach the
            // print setting that raised the event.
            try
            {
                if (e.PropertyName == "NestingMode")
                {
                    UpdateDoNest();
                }
            }
            catch (System.Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            base.UnregisterJobItem(jobItem);

            if (jobItem != null)
            {
                jobItem.PrintSetting.PropertyChanged -= PrintSetting_PropertyChanged;
            }
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);

            if (jobItem != null)
            {
                jobItem.PrintSetting.PropertyChanged += PrintSetting_PropertyChanged;
            }
        }

        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();

            UpdateDoNest();
        }

        private void UpdateDoNest()
        {
            if (CurrentJobItem == null)
            {
                DoNest = null;
                return;
            }

            // Example: a job in Default mode shows DoNest as null, and the setter writes nothing
            // for null, so Default survives the round trip.
            switch (CurrentJobItem.PrintSetting.NestingMode)
            {
                case LantavoNestMode.Default:
                    DoNest = null;
                    break;
                case LantavoNestMode.DoNotNest:
                    DoNest = false;
                    break;
                case LantavoNestMode.NestLikeDocuments:
                    DoNest = true;
                    break;
                // Any other mode keeps the previous DoNest value and only logs a warning.
                default:
                    LantavoTracer.TraceWarning("Unsupported nesting mode {0}", CurrentJobItem.PrintSetting.NestingMode);
                    break;
            }
        }
    }
}
