/*
 * Contract for job templates keyed by Guid: creating one from a job item and a reference page,
 * renaming it, setting privacy and deleting it. It also gives default templates per job type,
 * builds and retires working templates, and saves and returns a last-used template per client.
 */
using System;
using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Server
{
    public interface ILantavoTemplateManager
    {
        IReadOnlyList<LantavoJobTemplateSubset> CalculateUserTemplateSubsetList();
        LantavoJobTemplate GetDefaultTemplate(LantavoJobTypes jobType);
        LantavoJobTemplate GetTemplate(Guid templateId);
        bool UpdateTemplate(Guid templateId, LantavoJobItem jobItem);
        LantavoJobTemplate ConstructWorkingTemplate(Guid templateId);
        bool RetireWorkingTemplate(Guid templateId);
        /// <summary>
        /// Returns the Guid that the other methods then take as templateId.
        /// </summary>
        Guid CreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate);
        void RenameTemplate(Guid templateId, string newName);
        void SetTemplatePrivacy(Guid templateId, bool isPrivate);
        void DeleteTemplate(Guid templateId);

        /// <summary>
        /// Keyed by client id and not by template id; GetLastJobTemplate reads it back per client
        /// and job type.
        /// </summary>
        Guid SaveLastJobTemplate(Guid clientId, LantavoJobItem jobItem);
        LantavoJobTemplate GetLastJobTemplate(Guid clientId, LantavoJobTypes jobType);
        bool Initialized { get; }
        void Initialize();
        
    }
}
