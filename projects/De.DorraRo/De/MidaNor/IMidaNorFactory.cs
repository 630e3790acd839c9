using System;
using System.Collections.Generic;
using De.DorraRo;

namespace De.MidaNor
{
	/// <summary>
	/// The entry of a mailbox module assembly (<c>*Module.dll</c>, type <c>De.MidaNor.MidaNorFactory</c>):
	/// names the mailbox types it handles and creates their mailboxes.
	/// </summary>
	public interface IMidaNorFactory
	{
		/// <summary> The ids of the mailbox types this module handles. </summary>
		IEnumerable<int> MailboxTypeIds { get; }

		/// <summary> The mailbox type with the given id, or <c>null</c> if this module does not handle it. </summary>
		MidaNorType MailboxType(int mailboxTypeId);

		/// <summary> Fills in what a mailbox of this module's types needs and was not given. </summary>
		void AutoCompleteMailboxInfo(MidaNorInfo mailboxInfo);

		/// <summary>
		/// Creates the mailbox of <paramref name="mailboxInfo"/>, its local content below <paramref name="rootPath"/>.
		/// </summary>
		MidaNorModuleWrapper CreateMailbox(MidaNorInfo mailboxInfo, string rootPath,
			Action<Guid, MidaNorRequest, Uri> authenticationNeededAction, Action<MidaNorInfo, bool> updateMailboxCallback,
			int mailboxAuthenticationTimer);
	}
}
