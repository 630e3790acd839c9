namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the media of the targets of the server; they are read again when the server reports a change of its media
    /// or of its targets.
    /// </summary>
    public class LantavoMediaInfoController : LantavoController, ILantavoMediaInfoController
    {
        #region Fields

        private readonly ILantavoTargetController _targetController;
        private readonly ConcurrentDictionary<long, List<LantavoMediaInfoSubset>> _mediaInfoSubsetsByTarget = new ConcurrentDictionary<long, List<LantavoMediaInfoSubset>>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMediaInfoController"/> class.
        /// </summary>
        public LantavoMediaInfoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
                                          ILantavoTargetController targetController)
            : base(communicationContext, changesManager, connectionController)
        {
            this._targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            var executor = new LantavoTaskExecutionHelper("MediaInfoController-UpdateMediaInfoSubsets").SetWorker(this.UpdateMediaInfoSubsetsAsync);
            this.FinalizeConstructor(null, new ChangeDictionary { { LantavoChanges.Media, executor }, { LantavoChanges.OnlyTargets, executor } });
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;

        /// <inheritdoc />
        public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId)
        {
            List<LantavoMediaInfoSubset> subsets;
            return this._mediaInfoSubsetsByTarget.TryGetValue(targetId, out subsets) ? subsets.ToList() : new List<LantavoMediaInfoSubset>();
        }

        #endregion

        #region Non-public members

        private async Task UpdateMediaInfoSubsetsAsync()
        {
            var targetIds = this.ConnectionController.IsLoggedOn ? this._targetController.Targets.Select(x => x.Id).ToList() : new List<long>();
            foreach (var targetId in this._mediaInfoSubsetsByTarget.Keys.Except(targetIds).ToList())
            {
                this._mediaInfoSubsetsByTarget.TryRemove(targetId, out _);
            }
            foreach (var targetId in targetIds)
            {
                var subsets = await this.CommunicationContext.ExecuteAsync(service => service.ServiceGetMediaInfoSubsetsByTargetId(targetId),
                                                                           "service.ServiceGetMediaInfoSubsetsByTargetId()", nameof(this.UpdateMediaInfoSubsetsAsync)).ConfigureAwait(false);
                this._mediaInfoSubsetsByTarget[targetId] = subsets?.Where(x => x != null).ToList() ?? new List<LantavoMediaInfoSubset>();
            }

            LantavoNewToolsPortable.Raise(this.MediaInfoSubsetsForTargetChanged, this, EventArgs.Empty);
        }

        #endregion
    }
}
