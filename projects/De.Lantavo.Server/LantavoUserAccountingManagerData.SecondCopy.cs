namespace De.Lantavo.Server
{
	using System;
	using System.Runtime.Serialization;
	using De.DorraRo;

	/// <summary>
	/// Required for WCF serialization. Collection defining the content of the dictionary
	/// </summary>
	[CollectionDataContract( Name = "AccountingFieldRestrictionDictionary", ItemName = "Item" )]
	[Serializable]
	public class LantavoAccountingFieldRestrictionDictionary : System.Collections.Generic.Dictionary<int, LantavoAccountingFieldRestriction>
	{
		/// <summary>
		/// Dictionary implements ISerializable, so this constructor is needed for [Serializable]
		/// deserialization to rebuild the entries.
		/// </summary>
		protected LantavoAccountingFieldRestrictionDictionary( System.Runtime.Serialization.SerializationInfo info,
		                                                   System.Runtime.Serialization.StreamingContext context )
			: base( info, context ) {}

		/// <summary>
		/// The public parameterless constructor is what the collection data contract and ordinary
		/// callers use.
		/// </summary>
		public LantavoAccountingFieldRestrictionDictionary() {}
	} // end of class


	/// <summary>
	/// Data container for managing user privileges in special areas
	/// </summary>
	[DataContract]
	public class LantavoUserAccountingManagerData
	{
		/// <summary>
		/// IsAnonymousUsageAllowed property name
		/// </summary>
		public const string IsAnonymousUsageAllowedPropertyName = "IsAnonymousUsageAllowed";

		/// <summary>
		/// EnforceSecuredPrint property name
		/// </summary>
		public const string EnforceSecuredPrintPropertyName = "EnforceSecuredPrint";

		/// <summary>
		/// ClearAccountingAfterSubmitPrint property name
		/// </summary>
		public const string ClearAccountingAfterSubmitPrintPropertyName = "ClearAccountingAfterSubmitPrint";

		/// <summary>
		/// ClearAccountingAfterSubmitCopy property name
		/// </summary>
		public const string ClearAccountingAfterSubmitCopyPropertyName = "ClearAccountingAfterSubmitCopy";

		/// <summary>
		/// ClearAccountingAfterSubmitScan property name
		/// </summary>
		public const string ClearAccountingAfterSubmitScanPropertyName = "ClearAccountingAfterSubmitScan";


		/// <summary>
		/// Is anonymous usage of the server allowed
		/// </summary>
		[DataMember]
		public bool IsAnonymousUsageAllowed { get; set; } // default is true

		/// <summary>
		/// Will secured print be enforced
		/// </summary>
		[DataMember]
		public bool EnforceSecuredPrint { get; set; } // default is false

		/// <summary>
		/// Is accounting removed after submitting a print job
		/// </summary>
		[DataMember( Name = "ClearAccountingAfterSubmit" )]
		public bool ClearAccountingAfterSubmitPrint { get; set; } // default is false

		/// <summary>
		/// Is accounting removed after submitting a copy job
		/// </summary>
		[DataMember]
		public bool ClearAccountingAfterSubmitCopy { get; set; } // default is false

		/// <summary>
		/// Is accounting removed after submitting a scan job
		/// </summary>
		[DataMember]
		public bool ClearAccountingAfterSubmitScan { get; set; } // default is false

		/// <summary>
		/// The domain settings
		/// </summary>
		[DataMember( Name = "DomainSetting", IsRequired = false )]
		public LantavoDomainSetting DomainSetting { get; private set; } = new LantavoDomainSetting();

		/// <summary>
		/// The accounting field restrictions
		/// </summary>
		[DataMember( Name = "FieldRestrictions" )]
		public LantavoAccountingFieldRestrictionDictionary FieldRestrictions { get; private set; } = new LantavoAccountingFieldRestrictionDictionary();

		/// <summary>
		/// Defaults apply only to instances built in code, since DataContractSerializer does not
		/// run constructors or field initializers when it deserializes.
		/// </summary>
		public LantavoUserAccountingManagerData()
		{
			IsAnonymousUsageAllowed = true;
			EnforceSecuredPrint = false;
			ClearAccountingAfterSubmitPrint = false;
			ClearAccountingAfterSubmitCopy = false;
			ClearAccountingAfterSubmitScan = false;
		}

		/// <summary>
		/// Merges the specified other data with this one
		/// </summary>
		public void Merge( LantavoUserAccountingManagerData other )
		{
			// Throwing before any assignment leaves this instance untouched when no source is
			// given.
			if ( other == null )
				throw new ArgumentNullException( nameof( other ) );

			// Scalar flags are overwritten with the other instance's values rather than combined.
			IsAnonymousUsageAllowed = other.IsAnonymousUsageAllowed;
			EnforceSecuredPrint = other.EnforceSecuredPrint;
			// This property travels on the wire as "ClearAccountingAfterSubmit", so renaming the
			// property does not change the contract but changing that name breaks peers.
			ClearAccountingAfterSubmitPrint = other.ClearAccountingAfterSubmitPrint;
			ClearAccountingAfterSubmitCopy = other.ClearAccountingAfterSubmitCopy;
			ClearAccountingAfterSubmitScan = other.ClearAccountingAfterSubmitScan;

			// field restrictions
			FieldRestrictions.Clear();
			// Restrictions are replaced, not unioned: after the Clear only the other instance's
			// keys remain, and Add cannot hit duplicates because the source is itself a
			// dictionary.
			foreach ( var del in other.FieldRestrictions )
				FieldRestrictions.Add( del.Key, del.Value );

			// Domain settings are delegated to their own merge instead of being replaced, because
			// the setter is private.
			DomainSetting.MergeOrInitialize( other.DomainSetting );
		}
	}
}
