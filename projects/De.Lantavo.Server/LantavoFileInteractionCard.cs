using System;
using De.DorraRo;
using De.DorraRo.FileSystem;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Interaction card used by the FileTransferManager
	/// </summary>
	public class LantavoFileInteractionCard
	{
		/// <summary>
		/// Client id
		/// </summary>
		public Guid ClientId { get; private set; }

        /// <summary>
        /// Interaction id
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// Id, not used on the server, just forwared between User (Station Client) and Device (Starter Documents).
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Interaction category
        /// </summary>
        public LantavoInteractionCategory InteractionCategory { get; private set; }

		/// <summary>
		/// Detect color flag (true if file may be RGB)
		/// </summary>
		public Boolean DetectColor { get; private set; }

		/// <summary>
		/// Upload file info
		/// </summary>
		public ILantavoFileInfoBasic FileInfoBasic { get; private set; }

        /// <summary>
        /// Template id: May be null if blank document is used
        /// </summary>
        public Guid? TemplateId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LantavoFileInteractionCard(Guid clientId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, Boolean detectColor, Guid? templateId)
		{
			// Both constructors go through this shared method, so the null check on fileInfoBasic
			// applies to every instance.
			LantavoFileInteractionCardConstructor(clientId, interactionId, customId, interactionCategory, fileInfoBasic, detectColor, templateId);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public LantavoFileInteractionCard(LantavoFileInteractionCard interactionCard)
		{
			// A null source is rejected here, before any of its properties are read.
			if (interactionCard == null)
			{
				throw new ArgumentNullException("interactionCard");
			}

			// FileInfoBasic is passed on by reference, so the copy and the original point to the
			// same file info object.
			LantavoFileInteractionCardConstructor(interactionCard.ClientId, interactionCard.InteractionId, interactionCard.CustomId, interactionCard.InteractionCategory, interactionCard.FileInfoBasic, interactionCard.DetectColor, interactionCard.TemplateId);
		}
		
        /// <summary>
        /// LantavoFileInteractionCard constructor.
        /// All constructors must call this constructor!
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="interactionId"></param>
        /// <param name="customId"></param>
        /// <param name="interactionCategory"></param>
        /// <param name="fileInfoBasic"></param>
        /// <param name="detectColor"></param>
        /// <param name="templateId"></param>
		public void LantavoFileInteractionCardConstructor(Guid clientId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, Boolean detectColor, Guid? templateId)
		{
			// The file info is required. CustomId and TemplateId may be null, and a null
			// TemplateId means a blank document.
			if (fileInfoBasic == null)
			{
				throw new ArgumentNullException("fileInfoBasic");
			}

		    ClientId = clientId;
		    InteractionId = interactionId;
		    CustomId = customId;
		    InteractionCategory = interactionCategory;
		    FileInfoBasic = fileInfoBasic;
		    TemplateId = templateId;
		    DetectColor = detectColor;
		}
	}
}
