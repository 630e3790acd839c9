using System;
using System.Collections.Generic;
using De.DorraRo;

namespace De.MidaNor
{
	/// <summary>
	/// The factory of this module: mailboxes on folders of the server (mailbox type 1).
	/// </summary>
	public class MidaNorFactory : MarshalByRefObject, IMidaNorFactory
	{
		#region Fields

		/// <summary> The mailbox type of folders of the server. </summary>
		public const int LocalFolderMailboxTypeId = 1;

		#endregion Fields

		#region IMidaNorFactory Members

		/// <summary> The ids of the mailbox types this module handles. </summary>
		public IEnumerable<int> MailboxTypeIds
		{
			get { return new[] { LocalFolderMailboxTypeId }; }
		}

		/// <summary> The mailbox type with the given id, or <c>null</c>. </summary>
		public MidaNorType MailboxType(int mailboxTypeId)
		{
			if (mailboxTypeId != LocalFolderMailboxTypeId)
			{
				return null;
			}

			return new MidaNorType
			{
				MailboxTypeId = LocalFolderMailboxTypeId,
				DisplayName = "Local Folder",
				Group = MidaNorGroup.Working,
				RequiredFields = MidaNorSetupFields.None,
				CanTestConnection = false
			};
		}

		/// <summary> A folder mailbox is local to the server. </summary>
		public void AutoCompleteMailboxInfo(MidaNorInfo mailboxInfo)
		{
			if (mailboxInfo == null)
			{
				throw new ArgumentNullException("mailboxInfo");
			}

			mailboxInfo.IsLocal = true;
		}

		/// <summary> Creates the mailbox on its folder below <paramref name="rootPath"/>. </summary>
		public MidaNorModuleWrapper CreateMailbox(MidaNorInfo mailboxInfo, string rootPath,
			Action<Guid, MidaNorRequest, Uri> authenticationNeededAction, Action<MidaNorInfo, bool> updateMailboxCallback,
			int mailboxAuthenticationTimer)
		{
			return new MidaNorModuleWrapper(new LantavoLocalFolderModule(mailboxInfo, rootPath),
				authenticationNeededAction, updateMailboxCallback, mailboxAuthenticationTimer);
		}

		#endregion IMidaNorFactory Members
	}
}
