/*
 * Keeps the server's users, roles, features and accounting items in an Entity Framework accounting
 * database, and keeps a settings object that is saved to an XML file. The constructor builds the
 * session-salt and master-secret providers and the two authentication services. Initialize must
 * then be called once. It reads the settings, seeds or upgrades the database, loads the tags,
 * imports pending CSV files on an offline server and registers the instance as the user accounting
 * provider. The save methods split incoming lists into deleted and undeleted parts and process
 * them in batches of 256. Each batch checks names against a separate snapshot context, and most
 * saves then notify every client through the session manager.
 */
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.Crypto;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using Ninject;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;

namespace De.Lantavo.Server.Logic
{
	/// <summary>
	/// Each database call opens its own short-lived accounting context, so entities returned to
	/// callers are no longer tracked by any context.
	/// </summary>
	public class LantavoUserAccountingManager : ILantavoUserAccountingManagerBase, ILantavoUserAccountingProvider, IDisposable
	{
		public const string ACCOUNTINGSETTING_FILE_NAME = "accounting.xml";
		public const string ACCOUNTINGITEMS_FILE_BASE_NAME = "accounting_items.csv";
		/// <summary>
		/// Batch size shared by the user, role and accounting-item save and delete paths. For
		/// example, 600 items become two full batches of 256 and a remainder batch of 88, and each
		/// batch uses its own contexts.
		/// </summary>
		private const int MAXIMUM_PROCESSED_ACCOUNTING_ITEMS = 256;
		/// <summary>
		/// Built in the constructor from the server data directory. Its SessionSaltChanged event is
		/// handled until Dispose detaches it, and GetSessionSalts exposes its current salts.
		/// </summary>
		private readonly LantavoPeriodicChangingSessionSalt _changingSessionSalt;
		private readonly LantavoMasterSecretClientProvider _masterSecretClientProvider;
		/// <summary>
		/// Full path of accounting.xml in the database directory. ReadSetting reads this file and
		/// SaveSettingToFile writes it.
		/// </summary>
		private readonly string _accountingSettingFilePath;
		/// <summary>
		/// Path pattern with a "{0}" placeholder that SeedAccountingItemsFromFiles fills with a tag
		/// id, so each tag has its own CSV import file.
		/// </summary>
		private readonly string _accountingItemsFilePathPattern;
		private readonly LantavoServerType _serverType;
		private readonly LantavoMasterSecretServerProvider _masterSecretServerProvider;
		/// <summary>
		/// In-memory copy of the accounting tags. RefreshTags clears and refills it, Tags exposes
		/// it, and ReadSetting looks up tags 1 and 2 in it, so those lookups find nothing until it
		/// has been filled.
		/// </summary>
		private readonly List<LantavoAccountingTag> _tags = new List<LantavoAccountingTag>();
		/// <summary>
		/// Feature seeds, keyed by feature key. GetFeatures maps each tuple to LocalizationKey,
		/// IsReassignable and IsLicenseRelevant. Only Seed uses this table, so it is applied only
		/// to a database that has no user named Service.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, bool, bool>> BasicFeatureSeeds = new Dictionary<string, Tuple<string, bool, bool>>
		{
			["Activated"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Actived_Name", false, true),
			["AutoCad"] = new Tuple<string, bool, bool>("DongleLicenseFeature_AutoCad_Name", false, true)  ,
			["LantavoEic"] = new Tuple<string, bool, bool>("DongleLicenseFeature_LantavoEic_Name", false, true),
			["Eic"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Eic_Name", false, true),
			["WindowsPrinter"] = new Tuple<string, bool, bool>("DongleLicenseFeature_WindowsPrinter_Name", false, true),
			["CadClient"] = new Tuple<string, bool, bool>("DongleLicenseFeature_CadClient_Name", false, true),
			["GraphicsClient"] = new Tuple<string, bool, bool>("DongleLicenseFeature_GraphicsClient_Name", false, true),
			["ImageClient"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ImagePro_Name", false, true),
			["WebClient"] = new Tuple<string, bool, bool>("DongleLicenseFeature_WebClient_Name", false, true),
			["SmartPrinting"] = new Tuple<string, bool, bool>("DongleLicenseFeature_SmartPrinting_Name", false, true),
			["Cra"] = new Tuple<string, bool, bool>("DongleLicenseFeature_CostReviewApplication_Name", false, true),
			["Iview"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Iview_Name", false, true),
			["Iprint"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Iprint_Name", false, true),
			["Cc"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorCopy_Name", false, true),
			["Cp"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorPrint_Name", false, true),
			["Cs"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorScan_Name", false, true),
			["Mc"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoCopy_Name", false, true),
			["Mp"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoPrint_Name", false, true),
			["Ms"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoScan_Name", false, true),
			["Pdf"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Pdf_Name", false, true),
			["Hpgl"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Hpgl_Name", false, false),
			["Dwf"] = new Tuple<string, bool, bool>("DongleLicenseFeature_DesignWebFormat_Name", false, false),
			["Raster"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Raster_Name", false, false),
			["Profiling"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Profiling_Name", false, false),
			["CreateMedia"] = new Tuple<string, bool, bool>("DongleLicenseFeature_CreateMedia_Name", true, false),
			["AdvanceJob"] = new Tuple<string, bool, bool>("DongleLicenseFeature_AdvanceJob_Name", false, false),
			["AoiEditor"] = new Tuple<string, bool, bool>("DongleLicenseFeature_AoiEditor_Name", false, false),
			["Folding"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Folding_Name", false, true),
			["Accounting"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Accounting_Name", true, false),
			["AccountingAdmin"] = new Tuple<string, bool, bool>("DongleLicenseFeature_AccountingAdmin_Name", false, true),
			["Nesting"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Nesting_Name", false, false),
			["Paneling"] = new Tuple<string, bool, bool>("DongleLicenseFeature_Paneling_Name", false, false),
			["UserAdmin"] = new Tuple<string, bool, bool>("DongleLicenseFeature_UserAdmin_Name", true, false),
			["ServiceMode"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ServiceMode_Name", false, false)
		};
		/// <summary>
		/// Features added for V1.4, all reassignable and not license-relevant. They are seeded on a
		/// fresh database, and when DatabaseFeaturesUpToV14 reports false during Initialize.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, bool, bool>> AdditionalFeatureSeedsForV14 = new Dictionary<string, Tuple<string, bool, bool>>
		{
			["PresetSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_PresetSetup_Name", true, false),
			["MailboxSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MailboxSetup_Name", true, false),
			["BasicSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_BasicSetup_Name", true, false),
			["TemplateSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_TemplateSetup_Name", true, false),
			["PresetAdmin"] = new Tuple<string, bool, bool>("DongleLicenseFeature_PresetAdmin_Name", true, false),
			["GuestPrinterSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_GuestPrinterSetup_Name", true, false),
			["JobRetrieval"] = new Tuple<string, bool, bool>("DongleLicenseFeature_JobRetrieval_Name", true, false),
			["OutputSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_OutputSetup_Name", true, false),
			["SystemSetup"] = new Tuple<string, bool, bool>("DongleLicenseFeature_SystemSetup_Name", true, false),
			["QueueAdmin"] = new Tuple<string, bool, bool>("DongleLicenseFeature_QueueAdmin_Name", true, false),
			["QueueEdit"] = new Tuple<string, bool, bool>("DongleLicenseFeature_QueueEdit_Name", true, false),
			["QueueView"] = new Tuple<string, bool, bool>("DongleLicenseFeature_QueueView_Name", true, false),
			["ColorCopy"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorCopy_Name", true, false),
			["ColorPrint"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorPrint_Name", true, false),
			["ColorScan"] = new Tuple<string, bool, bool>("DongleLicenseFeature_ColorScan_Name", true, false),
			["MonoCopy"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoCopy_Name", true, false),
			["MonoPrint"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoPrint_Name", true, false),
			["MonoScan"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoScan_Name", true, false)
		};
		/// <summary>
		/// Features added for V1.6. They are seeded on a fresh database, during the V1.4 upgrade,
		/// and when no feature with the key ColorPrintForTouch exists yet.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, bool, bool>> AdditionalFeatureSeedsForV16 = new Dictionary<string, Tuple<string, bool, bool>>()
		{
			["ColorPrintForTouch"]= new Tuple<string, bool, bool>("DongleLicenseFeature_ColorPrintForTouch_Name", true, false),
			["MonoPrintForTouch"] = new Tuple<string, bool, bool>("DongleLicenseFeature_MonoPrintForTouch_Name", true, false)
		};
		/// <summary>
		/// In SeedRoles these features go only to the ServiceTechnician role.
		/// AddHiddenFeatureToNewRole also leaves them out of the hidden features it adds to new
		/// roles.
		/// </summary>
		private static readonly List<string> _featuresOnlyForService = new List<string>
		{
			"ServiceMode"
		};
		/// <summary>
		/// In SeedRoles these feature keys are given to the ServiceTechnician and Administrator
		/// roles, but not to User or Anonymous.
		/// </summary>
		private static readonly List<string> _featuresOnlyForAdminOrHigher = new List<string>
		{
			"UserAdmin",
			"AccountingAdmin",
			"GuestPrinterSetup",
			"JobRetrieval",
			"OutputSetup",
			"SystemSetup"
		};
		/// <summary>
		/// This list is empty, so the user-or-higher branch in SeedRoles never matches. Every
		/// feature that is in neither of the other two lists is given to all four seeded roles.
		/// </summary>
		private static readonly List<string> _featuresOnlyForUserOrHigher = new List<string>();
		public virtual LantavoConnectionState ConnectionState
		{
			// Always Offline here. The getter is virtual, so a derived manager can report another
			// state.
			get
			{
				return LantavoConnectionState.Offline;
			}
		}

		public LantavoMasterSecretServerProvider MasterSecretServerProvider
		{
			// Created in the constructor from the server data directory. Dispose disposes it.
			get
			{
				return _masterSecretServerProvider;
			}
		}

		public string PublicServerMasterKey
		{
			// The constructor reads this right after creating the server provider, to pass the key
			// on to the client provider.
			get
			{
				return _masterSecretServerProvider.PublicServerMasterKey;
			}
		}

		public ILantavoAuthenticationService<LantavoUser> UserAuthenticationService
		{
			// Set once in the constructor. It creates and checks user credentials when users are
			// saved or seeded.
			get;
		}

		public ILantavoAuthenticationService<LantavoAccountingItem> AccountingItemAuthenticationService
		{
			// Set once in the constructor. It creates and checks credentials for accounting items
			// in DoSaveAccountingItemsBase.
			get;
		}

		public bool IsAnonymousUsageAllowed
		{
			get
			{
				// This and the following flags read Data. Data is filled from accounting.xml, or
				// from app settings when the file could not be read or ResetSettings is true.
				return Data.IsAnonymousUsageAllowed;
			}
		}

		public bool EnforceSecuredPrint
		{
			get
			{
				return Data.EnforceSecuredPrint;
			}
		}

		public bool ClearAccountingAfterSubmitPrint
		{
			get
			{
				return Data.ClearAccountingAfterSubmitPrint;
			}
		}

		public bool ClearAccountingAfterSubmitCopy
		{
			get
			{
				return Data.ClearAccountingAfterSubmitCopy;
			}
		}

		public bool ClearAccountingAfterSubmitScan
		{
			get
			{
				return Data.ClearAccountingAfterSubmitScan;
			}
		}

		public IEnumerable<LantavoAccountingTag> Tags
		{
			get
			{
				// Returns the live list, so callers see the contents change whenever RefreshTags
				// runs.
				return _tags;
			}
		}

		/// <summary>
		/// Created when the object is built, so the constructor can attach the master-secret
		/// providers to DomainSetting before any settings file is merged into it.
		/// </summary>
		protected LantavoUserAccountingManagerData Data { get; } = new LantavoUserAccountingManagerData();

		protected ILantavoSettingManager SettingManager
		{
			get;
		}

		protected ILantavoSessionManager SessionManager
		{
			get;
		}

		protected ILantavoProviders Providers
		{
			get;
		}

		/// <summary>
		/// Initialize(bool) sets this only when derived is false. A call with true leaves it unset.
		/// </summary>
		protected bool Initialized
		{
			get;
			set;
		}

		/// <summary>
		/// Set by Dispose(bool). OnSettingChanged checks it and stops raising events after
		/// disposal.
		/// </summary>
		protected bool Disposed
		{
			get;
			private set;
		}

		[Inject]
		[LantavoTraceEntryExit]
		public LantavoUserAccountingManager(ILantavoSettingManager settingManager, ILantavoSessionManager sessionManager, ILantavoProviders providers)
		{
			if (settingManager == null)
			{
				throw new ArgumentNullException(nameof(settingManager));
			}
			if (settingManager.ServerDataDirectory == null)
			{
				throw new ArgumentException("ServerDataDirectory is null", nameof(settingManager));
			}
			if (sessionManager == null)
			{
				throw new ArgumentNullException(nameof(sessionManager));
			}
			if (providers == null)
			{
				throw new ArgumentNullException(nameof(providers));
			}
			SettingManager = settingManager;
			SessionManager = sessionManager;
			Providers = providers;
			// One salt generator instance is shared by the session salt, the server and client
			// master-secret providers and both authentication services.
			var standardSaltGenerator = new LantavoStandardSaltGenerator();
			_changingSessionSalt = new LantavoPeriodicChangingSessionSalt(settingManager.ServerDataDirectory, null, standardSaltGenerator);
			// Any salt change is forwarded to clients as an Accounting change. Dispose removes
			// this handler again.
			_changingSessionSalt.SessionSaltChanged += ChangingSessionSalt_SessionSaltChanged;
			_masterSecretServerProvider = new LantavoMasterSecretServerProvider(settingManager.ServerDataDirectory, standardSaltGenerator, _changingSessionSalt);
			// DomainSetting gets its decryption provider here and its encryption provider two
			// steps later. Both are in place before Initialize merges the settings file into Data.
			Data.DomainSetting.MasterSecretDecryptionProvider = _masterSecretServerProvider;
			_masterSecretClientProvider = new LantavoMasterSecretClientProvider(standardSaltGenerator, _changingSessionSalt);
			// Must follow the creation of the server provider, because PublicServerMasterKey reads
			// _masterSecretServerProvider.
			_masterSecretClientProvider.UpdatePublicServerMasterKey(PublicServerMasterKey);
			Data.DomainSetting.MasterSecretEncryptionProvider = _masterSecretClientProvider;
			// The authentication services are given this manager itself, so they are created only
			// after the providers above exist.
			UserAuthenticationService = new LantavoUserAuthenticationService(this, standardSaltGenerator);
			AccountingItemAuthenticationService = new LantavoAccountingItemAuthenticationService(this, standardSaltGenerator);
			_accountingSettingFilePath = Path.Combine(settingManager.ServerSetting.DatabaseDirectory, ACCOUNTINGSETTING_FILE_NAME);
			_accountingItemsFilePathPattern = LantavoImportExportTools.Combine(settingManager.ServerSetting.DatabaseDirectory, ACCOUNTINGITEMS_FILE_BASE_NAME, "{0}");
			_serverType = settingManager.ServerType;
		}

		[LantavoTraceEntryExit]
		private void ChangingSessionSalt_SessionSaltChanged(object sender, EventArgs e)
		{
			try
			{
				SessionManager.AddChangeInfoToAllClients(LantavoChanges.Accounting);
				LantavoTracer.TraceInfo("Session salt has been changed.");
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		public event EventHandler<EventArgs> SettingChanged;

		protected void OnSettingChanged()
		{
			// After disposal no SettingChanged event is raised.
			if (Disposed)
			{
				return;
			}
			LantavoNewToolsPortable.Raise(SettingChanged, this, EventArgs.Empty);
		}

		/// <exception cref="T:System.InvalidOperationException">This singleton has been initialized already.</exception>
		[LantavoTraceEntryExit]
		public virtual void Initialize()
		{
			// Public entry point. It passes false, so a successful run marks the instance as
			// initialized.
			Initialize(false);
		}

		/// <exception cref="T:System.InvalidOperationException">This singleton has been initialized already.</exception>
		[LantavoTraceEntryExit]
		protected virtual void Initialize(bool derived)
		{
			if (Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
			}
			ReadSetting(false);
			// DatabaseSeeded looks for a user named Service, and any database error counts as not
			// seeded. The settings are saved after seeding because seeding has just filled in the
			// tag restrictions.
			if (!DatabaseSeeded())
			{
				Seed();
				SaveSettingToFile();
			}
			else
			{
				// V1.4 upgrade. It adds the missing V1.4 and V1.6 features, resets the flags of
				// the old features and rebuilds the feature lists of the four built-in roles.
				// Because the V1.6 features now exist, the V1.6 check that follows finds
				// ColorPrintForTouch and skips its own role update.
				if (!DatabaseFeaturesUpToV14())
				{
					LantavoTracer.TraceInfo("Updating user db with new features added in V1.4 and V1.6 (HotFix)");
					SeedFeatures(GetFeatures(AdditionalFeatureSeedsForV14));
					SeedFeatures(GetFeatures(AdditionalFeatureSeedsForV16));

					// Runs before SeedRoles, so the rebuilt roles are based on the feature flags
					// as they are after this reset.
					UpdateOldBasicFeatures();
					SeedRoles();
				}
				// V1.6-only upgrade for databases that already passed V1.4. It adds the touch
				// print features and gives them to every role that holds the matching print
				// feature.
				if (!DatabaseFeaturesUpToV16())
				{
					LantavoTracer.TraceInfo("Updating user db with new features added in V1.6 (HotFix)");
					SeedFeatures(GetFeatures(AdditionalFeatureSeedsForV16));
					UpdateRolesForV16();
				}
				CheckAndCorrectLanguageAssignments();
			}
			try
			{
				// RefreshTags handles EntityException itself. A SqlException is traced here and
				// rethrown, so Initialized stays false.
				RefreshTags();
			}
			catch (SqlException ex)
			{
				LantavoTracer.TraceError("The accounting database could not be initialized successfully. Error: {0}", ex.Message);
				throw;
			}
			// Only an offline server imports the per-tag CSV files. This needs the tags that
			// RefreshTags just loaded.
			if (LantavoNewToolsPortable.IsOffline(_serverType))
			{
				SeedAccountingItemsFromFiles();
			}
			// Registers this instance with the shared providers before the initialized flag is
			// set.
			Providers.UserAccountingProvider = this;
			if (!derived)
			{
				Initialized = true;
			}
		}

		/// <summary>
		/// Returns the user only when the identifier names an existing, active, undeleted user and
		/// AuthenticateUser accepts the credential. Every other case, including a null identifier,
		/// is traced and returns null.
		/// </summary>
		public LantavoUser GetAuthenticatedUser(ILantavoCredential credential)
		{
			if (credential == null)
			{
				throw new ArgumentNullException("credential");
			}
			LantavoUser result = null;
			// GetUserByName throws on null, so a null identifier is handled here and treated as
			// "not found".
			LantavoUser userByName = (credential.Identifier != null) ? GetUserByName(credential.Identifier) : null;
			if (userByName != null)
			{
				if (!userByName.IsDeleted && userByName.IsActive)
				{
					// Decrypts the password with the server master secret before it is checked.
					// AuthenticateUser calls the same method again.
					credential.SetDecryptedPassword(_masterSecretServerProvider);
					if (AuthenticateUser(userByName, credential))
					{
						result = userByName;
						LantavoTracer.TraceInfo("Successful authentication of user '{0}'.", userByName.DisplayName);
					}
					else
					{
						LantavoTracer.TraceInfo("User '{0}' couldn't be authenticated.", userByName.DisplayName);
					}
				}
				else
				{
					LantavoTracer.TraceInfo("User '{0}' inactive or deleted.", userByName.DisplayName);
				}
			}
			else
			{
				LantavoTracer.TraceInfo("User '{0}' not found.", credential.Identifier);
			}
			return result;
		}

		public virtual LantavoUser GetUserByName(string userName)
		{
			// Matches the display name case-insensitively through GetFirstUser, which skips
			// deleted users and returns null on database errors.
			if (userName == null)
			{
				throw new ArgumentNullException(nameof(userName));
			}
			return GetFirstUser((LantavoUser x) => userName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The credential identifier must equal the user's display name, ignoring case. A
		/// hardware-token credential is checked against the card number. Any other credential
		/// passes if the password matches the stored server secret and salt, or, only when that
		/// fails, if the token matches the stored secret together with the two session salts.
		/// </summary>
		public virtual bool AuthenticateUser(LantavoUser user, ILantavoCredential credential)
		{
			if (user == null)
			{
				throw new ArgumentNullException(nameof(user));
			}
			if (credential == null)
			{
				throw new ArgumentNullException(nameof(credential));
			}
			if (!user.DisplayName.Equals(credential.Identifier, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			credential.SetDecryptedPassword(_masterSecretServerProvider);
			bool result;
			if (credential.PasswordIsHardwareToken)
			{
				// Card login needs AllowAuthenticateByCard, a non-empty card number and an exact
				// match. For example, card "1234" and token "1234" pass, while an empty card
				// number always fails.
				result = (user.AllowAuthenticateByCard && !string.IsNullOrEmpty(user.CardNumber) && user.CardNumber == credential.Password);
			}
			else
			{
				result = LantavoNewTools.CheckSecret(user.ServerAuthenticationSecret, user.ServerAuthenticationSalt, credential.Password);
				result = (result || LantavoNewTools.CheckToken(credential.Token, credential.SessionSalt, credential.SessionSalt2, user.ServerAuthenticationSecret));
			}
			return result;
		}

		[LantavoTraceEntryExit]
		public Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> GetAllRolesAndFeatures()
		{
			List<LantavoRole> roles;
			List<LantavoFeature> features;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					features = lantavoAccountingContext.DbFeatures.ToList<LantavoFeature>();
					roles = lantavoAccountingContext.DbRoles.Include((LantavoRole x) => x.Features).Where((LantavoRole x) => x.DeletedAt == null).ToList<LantavoRole>();
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					roles = new List<LantavoRole>();
					features = new List<LantavoFeature>();
				}
			}
			return new Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(roles, features);
		}

		[LantavoTraceEntryExit]
		public virtual Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> GetAllUsersRolesAndFeatures()
		{
			List<LantavoUser> users;
			List<LantavoRole> roles;
			List<LantavoFeature> features;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					features = lantavoAccountingContext.DbFeatures.ToList<LantavoFeature>();
					roles = lantavoAccountingContext.DbRoles.Include((LantavoRole x) => x.Features).Where((LantavoRole x) => x.DeletedAt == null).ToList<LantavoRole>();
					users = (from x in lantavoAccountingContext.DbUsers.Include((LantavoUser x) => x.Roles)
						where x.DeletedAt == null
						orderby x.DisplayName
						select x).ToList<LantavoUser>();
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					users = new List<LantavoUser>();
					roles = new List<LantavoRole>();
					features = new List<LantavoFeature>();
				}
			}
			return new Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(users, roles, features);
		}

		[LantavoTraceEntryExit]
		public virtual IEnumerable<LantavoUser> GetUsers(Expression<Func<LantavoUser, bool>> predicate)
		{
			List<LantavoUser> result;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					IQueryable<LantavoUser> queryable = from x in lantavoAccountingContext.DbUsers.Include("Roles.Features")
						where x.DeletedAt == null
						select x;
					if (predicate != null)
					{
						queryable = queryable.Where(predicate);
					}
					result = queryable.ToList<LantavoUser>();
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					result = new List<LantavoUser>();
				}
			}
			return result;
		}

		[LantavoTraceEntryExit]
		public virtual LantavoUser GetFirstUser(Expression<Func<LantavoUser, bool>> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}
			LantavoUser result;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					result = (from x in lantavoAccountingContext.DbUsers.Include("Roles.Features")
						where x.DeletedAt == null
						select x).FirstOrDefault(predicate);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					result = null;
				}
			}
			return result;
		}

		[LantavoTraceEntryExit]
		public IEnumerable<byte[]> GetSessionSalts()
		{
			return _changingSessionSalt.SessionSalts;
		}

		[LantavoTraceEntryExit]
		public IEnumerable<LantavoAccountingFieldContainer> RetrieveAllAccountingFields()
		{
			List<LantavoAccountingFieldContainer> fieldContainers = new List<LantavoAccountingFieldContainer>();
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				foreach (LantavoAccountingTag tag in lantavoAccountingContext.DbAccountingTags)
				{
					LantavoAccountingFieldContainer fieldContainer = new LantavoAccountingFieldContainer(tag);
					LantavoAccountingFieldRestriction restriction;
					if (Data.FieldRestrictions.TryGetValue(tag.Id, out restriction))
					{
						fieldContainer.Restriction = restriction;
					}
					else
					{
						LantavoTracer.TraceWarning("Cannot get restriction for tag {0}. Using default restriction {1}.", new object[]
						{
							tag.DisplayName,
							fieldContainer.Restriction
						});
					}
					fieldContainers.Add(fieldContainer);
				}
				using (IEnumerator<LantavoAccountingItem> itemEnumerator = (from x in lantavoAccountingContext.DbAccountingItems.Include((LantavoAccountingItem x) => x.AccountingTag)
					orderby x.DisplayName
					select x).GetEnumerator())
				{
					while (itemEnumerator.MoveNext())
					{
						LantavoAccountingItem item = itemEnumerator.Current;
						// Linear search per item, so the cost grows with tags times items.
						LantavoAccountingFieldContainer tagContainer = fieldContainers.FirstOrDefault((LantavoAccountingFieldContainer x) => x.TagId == item.AccountingTagId);
						if (tagContainer != null)
						{
							tagContainer.AddItem(item);
						}
					}
				}
			}
			return fieldContainers;
		}

		[LantavoTraceEntryExit]
		public LantavoRole LoadAnonymousRole()
		{
			LantavoRole result = null;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				result = (from role in lantavoAccountingContext.DbRoles.Include((LantavoRole x) => x.Features).ToList<LantavoRole>()
					where role.DisplayName == "Anonymous"
					select role).SingleOrDefault<LantavoRole>();
			}
			return result;
		}

		[LantavoTraceEntryExit]
		public void SaveRole(LantavoRole role)
		{
			if (role == null)
			{
				throw new ArgumentNullException(nameof(role));
			}
			if (role.Id > 0)
			{
				using (LantavoAccountingContext updateContext = new LantavoAccountingContext())
				{
					try
					{
						LantavoRole lantavoRole = (from x in updateContext.DbRoles.Include((LantavoRole x) => x.Features)
							where x.Id == role.Id
							select x).FirstOrDefault<LantavoRole>();
						if (lantavoRole != null)
						{
							// A role that may not be renamed keeps its stored name. The name is
							// captured before CopyContentFrom overwrites it and written back
							// afterwards.
							string displayName = string.Empty;
							if (!lantavoRole.AllowRename)
							{
								displayName = lantavoRole.DisplayName;
							}
							lantavoRole.CopyContentFrom(role, true, true, new string[0]);
							if (!string.IsNullOrEmpty(displayName))
							{
								lantavoRole.DisplayName = displayName;
							}
							IEnumerable<LantavoFeature> allFeatures = updateContext.DbFeatures.ToList<LantavoFeature>();
							// Only reassignable features follow the incoming role.
							// Non-reassignable ones stay as stored.
							LantavoUserAccountingManager.CopyFeaturesForSave(lantavoRole, allFeatures, role);
						}
						// Also runs when no role with that Id exists, in which case there is
						// nothing to save.
						updateContext.SaveChanges();
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					}
				}
			}
			else
			{
				using (LantavoAccountingContext insertContext = new LantavoAccountingContext())
				{
					try
					{
						IEnumerable<LantavoFeature> allFeatures = insertContext.DbFeatures.ToList<LantavoFeature>();
						// Replaces each incoming feature with the instance loaded by this context,
						// matched by Id, so that the new role links existing feature rows instead
						// of bringing in its own instances. An Id with no match leaves a null
						// entry.
						for (int i = 0; i < role.Features.Count<LantavoFeature>(); i++)
						{
							LantavoFeature roleFeature = role.Features[i];
							role.Features[i] = allFeatures.FirstOrDefault((LantavoFeature x) => x.Id == roleFeature.Id);
						}
						// Gives the new role every active, non-reassignable feature except
						// service-only ones.
						LantavoUserAccountingManager.AddHiddenFeatureToNewRole(role, allFeatures);
						insertContext.DbRoles.Add(role);
						insertContext.SaveChanges();
					}
					catch (Exception ex2)
					{
						LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex2));
					}
				}
			}
			SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
		}

		[LantavoTraceEntryExit]
		public void DeleteRole(LantavoRole entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}
			if (entity.Id > 0)
			{
				using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
				{
					try
					{
						LantavoRole lantavoRole = (from x in lantavoAccountingContext.DbRoles.Include((LantavoRole x) => x.Features)
							where x.Id == entity.Id
							select x).FirstOrDefault<LantavoRole>();
						if (lantavoRole != null && lantavoRole.AllowDelete)
						{
							lantavoAccountingContext.DbRoles.Remove(lantavoRole);
						}
						lantavoAccountingContext.SaveChanges();
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					}
				}
			}
			SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
		}

		[LantavoTraceEntryExit]
		public virtual void SaveUsers(IEnumerable<LantavoUser> items)
		{
			// Passes false, so clients are notified whenever anything was saved.
			SaveUsers(items, false);
		}

		[LantavoTraceEntryExit]
		public virtual bool SaveUsers(IEnumerable<LantavoUser> items, bool derived)
		{
			bool changed = false;
			if (items != null && items.Any<LantavoUser>())
			{
				IEnumerable<LantavoUser> source = from x in items
				where x != null
				select x;
				List<LantavoUser> deletedUsers = (from x in source
				where x.IsDeleted
				select x).ToList<LantavoUser>();
				List<LantavoUser> undeletedUsers = (from x in source
				where !x.IsDeleted
				select x).ToList<LantavoUser>();
				if (deletedUsers.Any<LantavoUser>())
				{
					DoSaveUsers(deletedUsers);
					changed = true;
				}
				if (undeletedUsers.Any<LantavoUser>())
				{
					DoSaveUsers(undeletedUsers);
					changed = true;
				}
				if (changed && !derived)
				{
					SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
				}
			}
			return changed;
		}

		[LantavoTraceEntryExit]
		public void SaveRoles(IEnumerable<LantavoRole> items)
		{
			if (items != null && items.Any<LantavoRole>())
			{
				IEnumerable<LantavoRole> source = from x in items
				where x != null
				select x;
				List<LantavoRole> deletedRoles = (from x in source
				where x.IsDeleted
				select x).ToList<LantavoRole>();
				List<LantavoRole> undeletedRoles = (from x in source
				where !x.IsDeleted
				select x).ToList<LantavoRole>();
				bool changed = false;
				if (deletedRoles.Any<LantavoRole>())
				{
					DoSaveRoles(deletedRoles);
					changed = true;
				}
				if (undeletedRoles.Any<LantavoRole>())
				{
					DoSaveRoles(undeletedRoles);
					changed = true;
				}
				if (changed)
				{
					SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
				}
			}
		}

		[LantavoTraceEntryExit]
		public void SaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId)
		{
			if (items != null && items.Any<LantavoAccountingItem>())
			{
				IEnumerable<LantavoAccountingItem> source = from x in items
				where x != null
				select x;
				List<LantavoAccountingItem> deletedItems = (from x in source
				where x.IsDeleted
				select x).ToList<LantavoAccountingItem>();
				List<LantavoAccountingItem> undeletedItems = (from x in source
				where !x.IsDeleted
				select x).ToList<LantavoAccountingItem>();
				bool changed = false;
				if (deletedItems.Any<LantavoAccountingItem>())
				{
					DoDeleteAccountingItems(deletedItems);
					changed = true;
				}
				if (undeletedItems.Any<LantavoAccountingItem>())
				{
					DoSaveAccountingItems(undeletedItems, tagId);
					changed = true;
				}
				if (changed)
				{
					SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
				}
			}
		}

		[LantavoTraceEntryExit]
		public LantavoAccountingItem FindAccountingItemById(int id)
		{
			LantavoAccountingItem result;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					result = lantavoAccountingContext.DbAccountingItems.FirstOrDefault((LantavoAccountingItem current) => current.Id == id);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
					result = null;
				}
			}
			return result;
		}

		[LantavoTraceEntryExit]
		public void SaveSetting(LantavoUserAccountingSetting setting)
		{
			if (setting == null)
			{
				return;
			}
			bool settingChanged;
			bool domainSettingChanged;
			// MergeSetting reports whether the file-backed settings changed (settingChanged) and
			// whether the domain settings changed (domainSettingChanged).
			this.Data.MergeSetting(setting, out settingChanged, out domainSettingChanged);
			bool tagNamesChanged = false;
			// FieldNames must not be null here, because Any is called on it directly.
			if (setting.FieldNames.Any<KeyValuePair<int, string>>())
			{
				using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
				{
					using (Dictionary<int, string>.Enumerator enumerator = setting.FieldNames.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							KeyValuePair<int, string> keyValuePair = enumerator.Current;
							LantavoAccountingTag lantavoAccountingTag = lantavoAccountingContext.DbAccountingTags.Single((LantavoAccountingTag x) => x.Id == keyValuePair.Key);
							// Becomes true as soon as any tag gets a different name, and stays
							// true for the rest of the loop.
							tagNamesChanged = (tagNamesChanged || lantavoAccountingTag.DisplayName != keyValuePair.Value);
							lantavoAccountingTag.DisplayName = keyValuePair.Value;
						}
					}
					lantavoAccountingContext.SaveChanges();
				}
			}
			if (settingChanged)
			{
				SaveSettingToFile();
			}
			if (domainSettingChanged)
			{
				HandleDomainSettingChanged();
			}
			// A change to the domain settings alone reaches only HandleDomainSettingChanged. It
			// raises no SettingChanged event and sends no client notification.
			if (settingChanged || tagNamesChanged)
			{
				OnSettingChanged();
				SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
			}
		}

		[LantavoTraceEntryExit]
		public LantavoUserAccountingSetting GetSetting()
		{
			// Builds a new setting object from Data each time it is called.
			return Data.MakeSetting(false);
		}

		public virtual LantavoUser GetUserBySid(string userSid)
		{
			int userId;
			LantavoUser result;
			if (int.TryParse(userSid, out userId))
			{
				result = this.GetFirstUser((LantavoUser x) => x.Id == userId);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Empty here. SaveSetting calls it only when MergeSetting reports a domain-setting change.
		/// </summary>
		protected virtual void HandleDomainSettingChanged()
		{
		}

		[LantavoTraceEntryExit]
		private void DoSaveUsers(IEnumerable<LantavoUser> items)
		{
			LantavoTracer.TraceInfo("DoSaveUsers ENTER.");
			if (items != null && items.Any<LantavoUser>())
			{
				LantavoUser[] itemArray = items.ToArray<LantavoUser>();
				int fullBatches = itemArray.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int remainder = itemArray.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int offset = 0;
				for (int i = 0; i < fullBatches; i++)
				{
					ArraySegment<LantavoUser> fullBatch = new ArraySegment<LantavoUser>(itemArray, offset, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
					DoSaveUsersBase(fullBatch);
					offset += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				}
				if (remainder > 0)
				{
					ArraySegment<LantavoUser> remainderBatch = new ArraySegment<LantavoUser>(itemArray, offset, remainder);
					DoSaveUsersBase(remainderBatch);
				}
			}
			LantavoTracer.TraceInfo("DoSaveUsers LEAVE.");
		}

		[LantavoTraceEntryExit]
		private void DoSaveUsersBase(IEnumerable<LantavoUser> items)
		{
			if (items != null && items.Any<LantavoUser>())
			{
				LantavoUser existingUser = null;
				LantavoUser sameNameUser = null;
				List<LantavoUser> snapshotUsers;
				using (LantavoAccountingContext snapshotContext = new LantavoAccountingContext())
				{
					// This snapshot of all users, including deleted ones, is loaded in a separate
					// context. It is used only for the case-insensitive name-uniqueness checks
					// below.
					snapshotUsers = snapshotContext.DbUsers.Include((LantavoUser x) => x.Roles).ToList<LantavoUser>();
				}
				using (LantavoAccountingContext saveContext = new LantavoAccountingContext())
				{
					// Roles loaded in the save context, so assigned roles are tracked instances.
					List<LantavoRole> roles = saveContext.DbRoles.ToList<LantavoRole>();
					using (IEnumerator<LantavoUser> userEnumerator = items.GetEnumerator())
					{
						while (userEnumerator.MoveNext())
						{
							LantavoUser user = userEnumerator.Current;
							if (user != null)
							{
								// DisplayName must not be null. This runs outside any try block,
								// so a null name throws out of the whole batch.
								string upperUserName = user.DisplayName.ToUpperInvariant();
								bool fallbackNeeded;
								if (user.Id > 0)
								{
									existingUser = (from current in saveContext.DbUsers.Include((LantavoUser x) => x.Roles)
										where current.Id == user.Id
										select current).FirstOrDefault<LantavoUser>();
									if (existingUser != null)
									{
										if (existingUser.Roles != null)
										{
											// A rename is accepted only if no undeleted user has
											// the same name ignoring case, or if the match is this
											// user. For example, renaming user 5 to "ALICE" while
											// undeleted user 8 is called "alice" is rejected with
											// a warning.
											sameNameUser = snapshotUsers.FirstOrDefault((LantavoUser current) => current.DisplayName.ToUpperInvariant() == upperUserName && !current.IsDeleted);
											if (sameNameUser == null || sameNameUser.Id == existingUser.Id)
											{
												try
												{
													// A new password creates fresh credentials, except
													// for the Service user, whose password cannot be
													// changed here. Without a password, the four stored
													// secret and salt fields are copied onto the
													// incoming user so CopyContentFrom does not replace
													// them with empty values.
													if (user.Password != null && existingUser.DisplayName != "Service")
													{
														UserAuthenticationService.CreateCredentials(user);
													}
													else
													{
														user.ServerAuthenticationSecret = existingUser.ServerAuthenticationSecret;
														user.ServerAuthenticationSalt = existingUser.ServerAuthenticationSalt;
														user.ClientAuthenticationSecret = existingUser.ClientAuthenticationSecret;
														user.ClientAuthenticationSalt = existingUser.ClientAuthenticationSalt;
													}
													// The plain password is cleared before the content
													// is copied onto the tracked entity.
													user.Password = null;
													// The built-in names cannot be renamed. They are
													// checked on the stored name, so an incoming rename
													// of either is undone.
													if (existingUser.DisplayName == "Administrator" || existingUser.DisplayName == "Service")
													{
														user.DisplayName = existingUser.DisplayName;
													}
													if (user.DisplayName == "Service")
													{
														user.DeactivatedAt = null;
													}
													// Both built-in users are undeleted on every save,
													// whatever the caller sent.
													if (user.DisplayName == "Administrator" || user.DisplayName == "Service")
													{
														user.DeletedAt = null;
													}
													existingUser.CopyContentFrom(user, true, true, new string[0]);
													if (user.DisplayName != "Administrator" && user.DisplayName != "Service")
													{
														// The stored roles are replaced by the incoming role
														// ids, resolved against the roles loaded above. Ids
														// that match no role are skipped with a warning.
														existingUser.Roles.Clear();
														using (IEnumerator<LantavoRole> userRoleEnumerator = user.Roles.GetEnumerator())
														{
															while (userRoleEnumerator.MoveNext())
															{
																LantavoRole userRole = userRoleEnumerator.Current;
																LantavoRole lantavoRole = roles.FirstOrDefault((LantavoRole x) => x.Id == userRole.Id);
																if (lantavoRole != null)
																{
																	existingUser.Roles.Add(lantavoRole);
																}
																else
																{
																	LantavoTracer.TraceWarning("UserRole not found (Id={0})!", new object[]
																	{
																		userRole.Id
																	});
																}
															}
														}
													}
													else
													{
														LantavoTracer.TraceWarning("Roles of serviceTechnician or Administrator not changed.");
													}
												}
												catch (OptimisticConcurrencyException ex)
												{
													LantavoTracer.TraceException(ex);
												}
												catch (Exception ex2)
												{
													LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex2));
												}
											}
											else
											{
												LantavoTracer.TraceWarning("Renaming user to a name already in use, stopping operation ({0}).", new object[]
												{
													user.DisplayName
												});
											}
										}
										else
										{
											LantavoTracer.TraceWarning("No roles found, stopping operation ({0}).", new object[]
											{
												user.DisplayName
											});
										}
										// This runs on the users tracked by this context, including
										// pending changes. If no active, undeleted user
										// other than Service holds the Administrator role, the
										// user named "Administrator" is reactivated as the
										// fallback.
										List<LantavoUser> trackedUsers = saveContext.DbUsers.Include((LantavoUser x) => x.Roles).ToList<LantavoUser>();
										// Example: if the only other active administrator was just
										// deactivated in this batch, no active user except Service
										// holds the role, so the user named Administrator is
										// reactivated.
										fallbackNeeded = !(from x in trackedUsers
										where x.IsActive && !x.IsDeleted && x.DisplayName != "Service" && x.Roles.Any((LantavoRole y) => y.DisplayName == "Administrator")
										select x).Any<LantavoUser>();
										if (fallbackNeeded)
										{
											LantavoUser administrator = trackedUsers.FirstOrDefault((LantavoUser x) => x.DisplayName == "Administrator");
											if (administrator != null)
											{
												administrator.DeactivatedAt = null;
											}
											else
											{
												LantavoTracer.TraceError("No fallback administrator found!");
											}
										}
										// The same check for the ServiceTechnician role. Unlike
										// the administrator check, the Service user counts as a
										// holder here.
										fallbackNeeded = !(from x in trackedUsers
										where x.IsActive && !x.IsDeleted && x.Roles.Any((LantavoRole y) => y.DisplayName == "ServiceTechnician")
										select x).Any<LantavoUser>();
										if (fallbackNeeded)
										{
											LantavoUser serviceTechnician = trackedUsers.FirstOrDefault((LantavoUser x) => x.DisplayName == "ServiceTechnician");
											if (serviceTechnician != null)
											{
												serviceTechnician.DeactivatedAt = null;
											}
											else
											{
												LantavoTracer.TraceError("No fall-back serviceTechnician found!");
											}
										}
									}
									else
									{
										LantavoTracer.TraceWarning("User not found, stopping operation ({0}).", new object[]
										{
											user.DisplayName
										});
									}
								}
								else
								{
									// The new-user path checks the snapshot, which is
									// case-insensitive and ignores deleted users. A user that has
									// just been inserted in this batch is already in it.
									existingUser = snapshotUsers.FirstOrDefault((LantavoUser current) => current.DisplayName.ToUpperInvariant() == upperUserName && !current.IsDeleted);
									if (existingUser == null)
									{
										// Credentials that are already valid are kept as they are.
										// New ones are made only when the check fails and a
										// password was given.
										bool credentialsValid = UserAuthenticationService.CheckCredentials(user);
										if (!credentialsValid && user.Password != null)
										{
											UserAuthenticationService.CreateCredentials(user);
										}
										user.Password = null;
										// New users get the server's local time as their creation
										// time.
										user.CreatedAt = DateTime.Now;
										for (int i = 0; i < user.Roles.Count<LantavoRole>(); i++)
										{
											LantavoRole userRole = user.Roles[i];
											// Incoming roles are swapped for the tracked roles
											// with the same Id. An unknown Id leaves a null entry.
											user.Roles[i] = roles.FirstOrDefault((LantavoRole x) => x.Id == userRole.Id);
										}
										saveContext.DbUsers.Add(user);
										// The insert is committed immediately and is not inside a
										// try block. A failure ends the batch, while users
										// inserted earlier in it remain saved.
										saveContext.SaveChanges();
										// Adding the user to the snapshot makes a second user with
										// the same name later in this batch count as a duplicate.
										snapshotUsers.Add(user);
									}
									else
									{
										LantavoTracer.TraceWarning("Another User of same name found, new user not added ({0}).", new object[]
										{
											user.DisplayName
										});
									}
								}
							}
						}
					}
					// Commits the updates and any fallback reactivations from this batch in one
					// call.
					saveContext.SaveChanges();
				}
			}
		}

		[LantavoTraceEntryExit]
		private void DoSaveRoles(IEnumerable<LantavoRole> items)
		{
			LantavoTracer.TraceInfo("DoSaveRoles ENTER.");
			if (items != null && items.Any<LantavoRole>())
			{
				LantavoRole[] itemArray = items.ToArray<LantavoRole>();
				int fullBatches = itemArray.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int remainder = itemArray.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int offset = 0;
				for (int i = 0; i < fullBatches; i++)
				{
					ArraySegment<LantavoRole> fullBatch = new ArraySegment<LantavoRole>(itemArray, offset, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
					DoSaveRolesBase(fullBatch);
					offset += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				}
				if (remainder > 0)
				{
					ArraySegment<LantavoRole> remainderBatch = new ArraySegment<LantavoRole>(itemArray, offset, remainder);
					DoSaveRolesBase(remainderBatch);
				}
			}
			LantavoTracer.TraceInfo("DoSaveRoles LEAVE.");
		}

		[LantavoTraceEntryExit]
		private void DoSaveRolesBase(IEnumerable<LantavoRole> items)
		{
			if (items != null && items.Any<LantavoRole>())
			{
				LantavoRole existingRole = null;
				LantavoRole sameNameRole = null;
				List<LantavoRole> snapshotRoles;
				using (LantavoAccountingContext snapshotContext = new LantavoAccountingContext())
				{
					snapshotRoles = snapshotContext.DbRoles.Include((LantavoRole x) => x.Features).ToList<LantavoRole>();
				}
				using (LantavoAccountingContext saveContext = new LantavoAccountingContext())
				{
					List<LantavoFeature> allFeature = saveContext.DbFeatures.ToList<LantavoFeature>();
					using (IEnumerator<LantavoRole> roleEnumerator = items.GetEnumerator())
					{
						while (roleEnumerator.MoveNext())
						{
							LantavoRole role = roleEnumerator.Current;
							if (role != null)
							{
								string upperRoleName = role.DisplayName.ToUpperInvariant();
								if (role.Id > 0)
								{
									existingRole = (from current in saveContext.DbRoles.Include((LantavoRole x) => x.Features)
										where current.Id == role.Id
										select current).FirstOrDefault<LantavoRole>();
									if (existingRole != null)
									{
										if (existingRole.Features != null)
										{
											sameNameRole = snapshotRoles.FirstOrDefault((LantavoRole current) => current.DisplayName.ToUpperInvariant() == upperRoleName && !current.IsDeleted);
											if (sameNameRole == null || sameNameRole.Id == existingRole.Id)
											{
												try
												{
													if (!existingRole.AllowRename)
													{
														role.DisplayName = existingRole.DisplayName;
													}
													if (!existingRole.AllowDelete)
													{
														role.IsDeleted = false;
													}
													if (role.DisplayName == "ServiceTechnician")
													{
														role.DeactivatedAt = null;
													}
													existingRole.CopyContentFrom(role, true, true, new string[0]);
													if (role.DisplayName != "ServiceTechnician")
													{
														LantavoUserAccountingManager.CopyFeaturesForSave(existingRole, allFeature, role);
													}
													else
													{
														LantavoTracer.TraceWarning("Features of serviceTechnician not changed.");
													}
													// Every path through the try block ends the
													// iteration, so the rename warning below is reached
													// only when the name check fails.
													continue;
												}
												catch (OptimisticConcurrencyException ex)
												{
													LantavoTracer.TraceException(ex);
													continue;
												}
												catch (Exception ex2)
												{
													LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex2));
													continue;
												}
											}
											LantavoTracer.TraceWarning("Renaming roles to a name already in use, stopping operation ({0}).", new object[]
											{
												role.DisplayName
											});
										}
										else
										{
											LantavoTracer.TraceWarning("No features found, stopping operation ({0}).", new object[]
											{
												role.DisplayName
											});
										}
									}
									else
									{
										LantavoTracer.TraceWarning("Role not found, stopping operation ({0}).", new object[]
										{
											role.DisplayName
										});
									}
								}
								else
								{
									existingRole = snapshotRoles.FirstOrDefault((LantavoRole current) => current.DisplayName.ToUpperInvariant() == upperRoleName && !current.IsDeleted);
									if (existingRole == null)
									{
										// Same swap to tracked feature instances as in SaveRole.
										// An unknown Id leaves a null entry.
										for (int i = 0; i < role.Features.Count<LantavoFeature>(); i++)
										{
											LantavoFeature roleFeature = role.Features[i];
											role.Features[i] = allFeature.FirstOrDefault((LantavoFeature x) => x.Id == roleFeature.Id);
										}
										// New roles receive the hidden features here. Since
										// CopyFeaturesForSave ignores non-reassignable features,
										// later updates leave them in place.
										LantavoUserAccountingManager.AddHiddenFeatureToNewRole(role, allFeature);
										saveContext.DbRoles.Add(role);
										saveContext.SaveChanges();
										snapshotRoles.Add(role);
									}
									else
									{
										LantavoTracer.TraceWarning("Another role of same name found, new role not added ({0}).", new object[]
										{
											role.DisplayName
										});
									}
								}
							}
						}
					}
					saveContext.SaveChanges();
				}
			}
		}

		/// <summary>
		/// Syncs reassignable features by Id: a feature in the source is added to the target if
		/// missing, and a feature missing from the source is removed from the target. For example,
		/// with source {3,5} and target {3,7}, all reassignable, the target becomes {3,5}.
		/// Non-reassignable features on the target are never touched. The feature list and the
		/// target come from the same context, so Remove works on the same instances.
		/// </summary>
		private static void CopyFeaturesForSave(LantavoRole target, IEnumerable<LantavoFeature> allFeature, LantavoRole source)
		{
			using (IEnumerator<LantavoFeature> enumerator = allFeature.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LantavoFeature feature = enumerator.Current;
					if (feature.IsReassignable)
					{
						if (source.Features.Any((LantavoFeature x) => x.Id == feature.Id))
						{
							if (!target.Features.Any((LantavoFeature x) => x.Id == feature.Id))
							{
								target.Features.Add(feature);
							}
						}
						else if (target.Features.Any((LantavoFeature x) => x.Id == feature.Id))
						{
							target.Features.Remove(feature);
						}
					}
				}
			}
			if (source.Features.Intersect(allFeature).Any<LantavoFeature>())
			{
				LantavoTracer.TraceWarning("RoleFeatures not found (Id={0})!", new object[]
				{
					string.Join(",", from x in source.Features.Intersect(allFeature)
						select x.Id)
				});
			}
		}

		/// <summary>
		/// Adds every active, non-reassignable feature whose display name is not service-only. The
		/// caller is expected to pass the features loaded by its own context.
		/// </summary>
		private static void AddHiddenFeatureToNewRole(LantavoRole role, IEnumerable<LantavoFeature> allFeatures)
		{
			using (IEnumerator<LantavoFeature> enumerator = (from x in allFeatures
				where !x.IsReassignable && x.IsActive && !_featuresOnlyForService.Contains(x.DisplayName)
				select x).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LantavoFeature hiddenFeature = enumerator.Current;
					role.Features.Add(hiddenFeature);
				}
			}
		}

		[LantavoTraceEntryExit]
		private void DoSaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId)
		{
			LantavoTracer.TraceInfo("DoSaveAccountingItems ENTER.");
			if (items != null && items.Any<LantavoAccountingItem>())
			{
				LantavoAccountingItem[] itemArray = items.ToArray<LantavoAccountingItem>();
				int fullBatches = itemArray.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int remainder = itemArray.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int offset = 0;
				for (int i = 0; i < fullBatches; i++)
				{
					ArraySegment<LantavoAccountingItem> fullBatch = new ArraySegment<LantavoAccountingItem>(itemArray, offset, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
					DoSaveAccountingItemsBase(fullBatch, tagId);
					offset += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				}
				if (remainder > 0)
				{
					ArraySegment<LantavoAccountingItem> remainderBatch = new ArraySegment<LantavoAccountingItem>(itemArray, offset, remainder);
					DoSaveAccountingItemsBase(remainderBatch, tagId);
				}
			}
			LantavoTracer.TraceInfo("DoSaveAccountingItems LEAVE.");
		}

		[LantavoTraceEntryExit]
		private void DoSaveAccountingItemsBase(IEnumerable<LantavoAccountingItem> items, int tagId)
		{
			if (items != null && items.Any<LantavoAccountingItem>())
			{
				LantavoAccountingItem existingItem = null;
				LantavoAccountingItem sameNameItem = null;
				List<LantavoAccountingItem> snapshotItems;
				using (LantavoAccountingContext snapshotContext = new LantavoAccountingContext())
				{
					snapshotItems = (from x in snapshotContext.DbAccountingItems
						where x.AccountingTagId == tagId
						select x).ToList<LantavoAccountingItem>();
				}
				using (LantavoAccountingContext saveContext = new LantavoAccountingContext())
				{
					LantavoAccountingTag lantavoAccountingTag = saveContext.DbAccountingTags.Single((LantavoAccountingTag x) => x.Id == tagId);
					using (IEnumerator<LantavoAccountingItem> itemEnumerator = items.GetEnumerator())
					{
						while (itemEnumerator.MoveNext())
						{
							LantavoAccountingItem item = itemEnumerator.Current;
							if (item != null)
							{
								string upperItemName = item.DisplayName.ToUpperInvariant();
								if (item.Id > 0)
								{
									existingItem = saveContext.DbAccountingItems.FirstOrDefault((LantavoAccountingItem current) => current.Id == item.Id);
									if (existingItem != null)
									{
										// The stored item must have a tag with a positive Id.
										// Otherwise it is skipped and the tag id, or "<null>", is
										// traced.
										if (existingItem.AccountingTag != null && existingItem.AccountingTag.Id > 0)
										{
											sameNameItem = snapshotItems.FirstOrDefault((LantavoAccountingItem current) => current.DisplayName.ToUpperInvariant() == upperItemName && !current.IsDeleted);
											if (sameNameItem == null || sameNameItem.Id == existingItem.Id)
											{
												try
												{
													if (item.Password != null)
													{
														AccountingItemAuthenticationService.CreateCredentials(item);
													}
													else
													{
														item.ServerAuthenticationSecret = existingItem.ServerAuthenticationSecret;
														item.ServerAuthenticationSalt = existingItem.ServerAuthenticationSalt;
														item.ClientAuthenticationSecret = existingItem.ClientAuthenticationSecret;
														item.ClientAuthenticationSalt = existingItem.ClientAuthenticationSalt;
													}
													item.Password = null;
													existingItem.CopyContentFrom(item, true, true, new string[0]);
													// For example, an item stored under tag 1 and saved
													// with tagId 2 is moved to tag 2. The move is traced
													// using both tags' names.
													if (existingItem.AccountingTag.Id != tagId)
													{
														LantavoTracer.TraceDebug("Tag changed from {0} to {1}", new object[]
														{
															existingItem.AccountingTag.DisplayName,
															lantavoAccountingTag.DisplayName
														});
														existingItem.AccountingTag = lantavoAccountingTag;
														// Every path through the try block ends the
														// iteration, so the rename warning below is reached
														// only when the name check fails.
														continue;
													}
													continue;
												}
												catch (Exception ex)
												{
													LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
													continue;
												}
											}
											LantavoTracer.TraceWarning("Renaming accounting item to a name already in use, stopping operation ({0}).", new object[]
											{
												item.DisplayName
											});
										}
										else
										{
											object tagIdText;
											if (existingItem.AccountingTag != null)
											{
												int id = existingItem.AccountingTag.Id;
												tagIdText = id.ToString(CultureInfo.InvariantCulture);
											}
											else
											{
												tagIdText = "<null>";
											}
											LantavoTracer.TraceWarning("AccountingTag ({0}) not set correctly, stopping operation ({1}).", new object[]
											{
												tagIdText,
												item.DisplayName
											});
										}
									}
									else
									{
										LantavoTracer.TraceWarning("Accounting item not found, stopping operation ({0}). (ID={1})", new object[]
										{
											item.DisplayName,
											item.Id
										});
									}
								}
								else
								{
									// The new-item path checks the per-tag snapshot ignoring case,
									// so "abc" and "ABC" clash.
									sameNameItem = snapshotItems.FirstOrDefault((LantavoAccountingItem current) => current.DisplayName.ToUpperInvariant() == upperItemName && !current.IsDeleted);
									if (sameNameItem == null)
									{
										try
										{
											bool credentialsValid = AccountingItemAuthenticationService.CheckCredentials(item);
											if (!credentialsValid && item.Password != null)
											{
												AccountingItemAuthenticationService.CreateCredentials(item);
											}
											item.Password = null;
											// The new item is attached to the tag loaded by this
											// context, not to any tag object it came with.
											item.AccountingTag = lantavoAccountingTag;
											saveContext.DbAccountingItems.Add(item);
											saveContext.SaveChanges();
											snapshotItems.Add(item);
											// After a successful insert the iteration ends here,
											// so the duplicate warning below is reached only when
											// the name already exists.
											continue;
										}
										catch (OptimisticConcurrencyException ex2)
										{
											LantavoTracer.TraceException(ex2);
											continue;
										}
										catch (Exception ex3)
										{
											LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex3));
											continue;
										}
									}
									LantavoTracer.TraceWarning("Another Item of same name found, new item not added ({0}).", new object[]
									{
										item.DisplayName
									});
								}
							}
						}
					}
					// Commits the updates and tag moves from this batch in one call.
					saveContext.SaveChanges();
				}
			}
		}

		[LantavoTraceEntryExit]
		private void DoDeleteAccountingItems(IEnumerable<LantavoAccountingItem> items)
		{
			LantavoTracer.TraceInfo("DoDeleteAccountingItems ENTER.");
			if (items != null && items.Any<LantavoAccountingItem>())
			{
				LantavoAccountingItem[] itemArray = items.ToArray<LantavoAccountingItem>();
				// Same batching as DoSaveUsers. Deletion needs no snapshot, only a lookup by Id.
				int fullBatches = itemArray.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int remainder = itemArray.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				int offset = 0;
				for (int i = 0; i < fullBatches; i++)
				{
					ArraySegment<LantavoAccountingItem> fullBatch = new ArraySegment<LantavoAccountingItem>(itemArray, offset, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
					DoDeleteAccountingItemsBase(fullBatch);
					offset += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
				}
				if (remainder > 0)
				{
					ArraySegment<LantavoAccountingItem> remainderBatch = new ArraySegment<LantavoAccountingItem>(itemArray, offset, remainder);
					DoDeleteAccountingItemsBase(remainderBatch);
				}
			}
			LantavoTracer.TraceInfo("DoDeleteAccountingItems LEAVE.");
		}

		[LantavoTraceEntryExit]
		private void DoDeleteAccountingItemsBase(IEnumerable<LantavoAccountingItem> items)
		{
			if (items != null && items.Any<LantavoAccountingItem>())
			{
				using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
				{
					using (IEnumerator<LantavoAccountingItem> enumerator = items.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							LantavoAccountingItem item = enumerator.Current;
							if (item != null)
							{
								try
								{
									LantavoAccountingItem lantavoAccountingItem = lantavoAccountingContext.DbAccountingItems.FirstOrDefault((LantavoAccountingItem current) => current.Id == item.Id);
									if (lantavoAccountingItem != null)
									{
										lantavoAccountingContext.DbAccountingItems.Remove(lantavoAccountingItem);
									}
									else
									{
										LantavoTracer.TraceWarning("Accounting item not found ({0}). (ID={1})", new object[]
										{
											item.DisplayName,
											item.Id
										});
									}
								}
								catch (Exception ex)
								{
									LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
								}
							}
						}
					}
					lantavoAccountingContext.SaveChanges();
				}
			}
		}

		[LantavoTraceEntryExit]
		private void DoDeleteAllAccountingItems(int tagId)
		{
			bool removed = false;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				IEnumerable<LantavoAccountingItem> tagItems = (from x in lantavoAccountingContext.DbAccountingItems
					where x.AccountingTagId == tagId
					select x).ToArray<LantavoAccountingItem>();
				if (tagItems.Any<LantavoAccountingItem>())
				{
					foreach (LantavoAccountingItem current in tagItems)
					{
						try
						{
							lantavoAccountingContext.DbAccountingItems.Remove(current);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
						}
					}
					lantavoAccountingContext.SaveChanges();
					removed = true;
				}
			}
			if (removed)
			{
				SessionManager.AddChangeInfoToAllClients(LantavoChanges.Userinfo);
			}
		}

		[LantavoTraceEntryExit]
		private void Seed()
		{
			SeedAccountingTags();
			SeedFeatures(GetFeatures(BasicFeatureSeeds));
			SeedFeatures(GetFeatures(AdditionalFeatureSeedsForV14));
			SeedFeatures(GetFeatures(AdditionalFeatureSeedsForV16));
			SeedRoles();
			SeedUsers();
		}

		/// <summary>
		/// A user named Service marks the database as seeded. Any error, such as an unreachable
		/// database, returns false.
		/// </summary>
		private static bool DatabaseSeeded()
		{
			bool result = false;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					result = lantavoAccountingContext.DbUsers.Any((LantavoUser x) => x.DisplayName == "Service");
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
				}
			}
			return result;
		}

		/// <summary>
		/// Counts as V1.4 only if BasicSetup exists and CreateMedia is reassignable, which is the
		/// flag UpdateOldBasicFeatures sets. On error it returns false and the upgrade runs again;
		/// seeding features by key never adds the same key twice.
		/// </summary>
		private static bool DatabaseFeaturesUpToV14()
		{
			bool result = false;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					result = (lantavoAccountingContext.DbFeatures.Any((LantavoFeature x) => x.Key == "BasicSetup") && lantavoAccountingContext.DbFeatures.Any((LantavoFeature x) => x.Key == "CreateMedia" && x.IsReassignable));
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
				}
			}
			return result;
		}

		/// <summary>
		/// A ColorPrintForTouch feature marks V1.6. On error it returns false.
		/// </summary>
		private static bool DatabaseFeaturesUpToV16()
		{
			bool result = false;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					result = lantavoAccountingContext.DbFeatures.Any((LantavoFeature x) => x.Key == "ColorPrintForTouch");
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
				}
			}
			return result;
		}

		/// <summary>
		/// Finds the user Administrator holding the Administrator role and the user Service holding
		/// the ServiceTechnician role. If the Service user has a non-empty language, both users'
		/// languages are set to empty. Exceptions are traced.
		/// </summary>
		private static void CheckAndCorrectLanguageAssignments()
		{
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				try
				{
					DbQuery<LantavoUser> dbQuery = lantavoAccountingContext.DbUsers.Include("Roles");
					LantavoUser administrator = null;
					LantavoUser serviceUser = null;
					foreach (LantavoUser user in dbQuery)
					{
						if (user.DisplayName.Equals("Administrator") && user.Roles.Any((LantavoRole x) => x.DisplayName == "Administrator"))
						{
							administrator = user;
						}
						if (user.DisplayName.Equals("Service") && user.Roles.Any((LantavoRole x) => x.DisplayName == "ServiceTechnician"))
						{
							serviceUser = user;
						}
					}
					if (!string.IsNullOrEmpty(serviceUser?.Language))
					{
						serviceUser.Language = string.Empty;
						administrator.Language = string.Empty;
						lantavoAccountingContext.SaveChanges();
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(ex));
				}
			}
		}

		/// <summary>
		/// Merges accounting.xml into Data when the file exists. If DomainSetting.EncryptPassword
		/// returns true, the file is rewritten at once. An ArgumentException overwrites the file
		/// with the current Data, while the other two handled errors are only traced. App-setting
		/// values are applied when no file was read or a reset is requested; each value defaults to
		/// what Data already holds.
		/// </summary>
		private void ReadSetting(bool resetSettings)
		{
			bool settingFileRead = false;
			if (File.Exists(_accountingSettingFilePath))
			{
				try
				{
					LantavoTracer.TraceInfo("Using setting file '{0}'.", _accountingSettingFilePath);
					LantavoUserAccountingManagerData lantavoUserAccountingManagerData = LantavoNewTools.FromFile<LantavoUserAccountingManagerData>(_accountingSettingFilePath, new Type[0]);
					Data.Merge(lantavoUserAccountingManagerData);
					settingFileRead = true;
					if (Data.DomainSetting.EncryptPassword())
					{
						LantavoNewTools.ToFile<LantavoUserAccountingManagerData>(_accountingSettingFilePath, Data, new Type[0]);
					}
				}
				catch (FileNotFoundException ex)
				{
					LantavoTracer.TraceException(ex);
				}
				catch (ArgumentException ex2)
				{
					LantavoTracer.TraceException(ex2);
					try
					{
						LantavoNewTools.ToFile<LantavoUserAccountingManagerData>(_accountingSettingFilePath, Data, new Type[0]);
					}
					catch (Exception ex3)
					{
						LantavoTracer.TraceException(ex3);
					}
				}
				catch (CryptographicException ex4)
				{
					LantavoTracer.TraceException(ex4);
				}
			}
			AppSettingsReader appSettingsReader = new AppSettingsReader();
			// For example, ResetSettings=true in the application settings makes the app-setting
			// values override the file on every start.
			resetSettings = (resetSettings || LantavoNewTools.ReadNonEnumValue<bool>(appSettingsReader, "ResetSettings", false));
			if (!settingFileRead || resetSettings)
			{
				Data.IsAnonymousUsageAllowed = LantavoNewTools.ReadNonEnumValue<bool>(appSettingsReader, "IsAnonymousUsageAllowed", Data.IsAnonymousUsageAllowed);
				Data.ClearAccountingAfterSubmitPrint = LantavoNewTools.ReadNonEnumValue<bool>(appSettingsReader, "ClearAccountingAfterSubmitPrint", Data.ClearAccountingAfterSubmitPrint);
				Data.ClearAccountingAfterSubmitCopy = LantavoNewTools.ReadNonEnumValue<bool>(appSettingsReader, "ClearAccountingAfterSubmitCopy", Data.ClearAccountingAfterSubmitCopy);
				Data.ClearAccountingAfterSubmitScan = LantavoNewTools.ReadNonEnumValue<bool>(appSettingsReader, "ClearAccountingAfterSubmitScan", Data.ClearAccountingAfterSubmitScan);
				// Tag 1 gets an Optionally restriction if none is stored, then JobNumberRequired
				// may override it. This lookup only finds the tag once RefreshTags has filled the
				// tag cache.
				LantavoAccountingTag jobNumberTag = Tags.FirstOrDefault((LantavoAccountingTag x) => x.Id == 1);
				if (jobNumberTag != null)
				{
					if (!Data.FieldRestrictions.Any((KeyValuePair<int, LantavoAccountingFieldRestriction> x) => x.Key == jobNumberTag.Id))
					{
						Data.FieldRestrictions[jobNumberTag.Id] = LantavoAccountingFieldRestriction.Optionally;
					}
					Data.FieldRestrictions[jobNumberTag.Id] = LantavoNewTools.ReadEnumValue<LantavoAccountingFieldRestriction>(appSettingsReader, "JobNumberRequired", Data.FieldRestrictions[jobNumberTag.Id]);
				}
				// Tag 2 follows the same rule, with DescriptionRequired as the override key.
				LantavoAccountingTag descriptionTag = Tags.FirstOrDefault((LantavoAccountingTag x) => x.Id == 2);
				if (descriptionTag != null)
				{
					if (!Data.FieldRestrictions.Any((KeyValuePair<int, LantavoAccountingFieldRestriction> x) => x.Key == descriptionTag.Id))
					{
						Data.FieldRestrictions[descriptionTag.Id] = LantavoAccountingFieldRestriction.Optionally;
					}
					Data.FieldRestrictions[descriptionTag.Id] = LantavoNewTools.ReadEnumValue<LantavoAccountingFieldRestriction>(appSettingsReader, "DescriptionRequired", Data.FieldRestrictions[descriptionTag.Id]);
				}
			}
		}

		[LantavoTraceEntryExit]
		private void SaveSettingToFile()
		{
			try
			{
				LantavoTracer.TraceInfo("Using setting file '{0}'.", _accountingSettingFilePath);
				LantavoNewTools.ToFile<LantavoUserAccountingManagerData>(_accountingSettingFilePath, Data, new Type[0]);
			}
			catch (ArgumentException ex)
			{
				LantavoTracer.TraceException(ex);
			}
			catch (SerializationException ex2)
			{
				LantavoTracer.TraceException(ex2);
			}
		}

		/// <summary>
		/// Returns a deferred query, so every enumeration creates new feature objects. For example,
		/// "Hpgl" becomes Key "Hpgl", LocalizationKey "DongleLicenseFeature_Hpgl_Name", not
		/// reassignable, not license-relevant, and active.
		/// </summary>
		private static IEnumerable<LantavoFeature> GetFeatures(Dictionary<string, Tuple<string, bool, bool>> featureSeeds)
		{
			return from feature in featureSeeds
			select new LantavoFeature
			{
				Key = feature.Key,
				LocalizationKey = feature.Value.Item1,
				IsReassignable = feature.Value.Item2,
				IsLicenseRelevant = feature.Value.Item3,
				IsActive = true
			};
		}

		/// <summary>
		/// Adds only features whose key is not in the database yet. Existing features keep their
		/// stored flags, so running it again changes nothing.
		/// </summary>
		private void SeedFeatures(IEnumerable<LantavoFeature> features)
		{
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				using (IEnumerator<LantavoFeature> enumerator = features.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LantavoFeature feature = enumerator.Current;
						if (!lantavoAccountingContext.DbFeatures.Any((LantavoFeature x) => x.Key == feature.Key))
						{
							lantavoAccountingContext.DbFeatures.Add(feature);
						}
					}
				}
				lantavoAccountingContext.SaveChanges();
			}
		}

		/// <summary>
		/// Every role that holds ColorPrint also gets ColorPrintForTouch, and the same goes for
		/// MonoPrint and MonoPrintForTouch. Roles that already hold the touch feature are left
		/// alone, and deleted roles are included.
		/// </summary>
		private void UpdateRolesForV16()
		{
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				LantavoFeature colorPrintFeature = lantavoAccountingContext.DbFeatures.FirstOrDefault((LantavoFeature x) => x.Key == "ColorPrint");
				LantavoFeature monoPrintFeature = lantavoAccountingContext.DbFeatures.FirstOrDefault((LantavoFeature x) => x.Key == "MonoPrint");
				LantavoFeature colorPrintForTouchFeature = lantavoAccountingContext.DbFeatures.FirstOrDefault((LantavoFeature x) => x.Key == "ColorPrintForTouch");
				LantavoFeature monoPrintForTouchFeature = lantavoAccountingContext.DbFeatures.FirstOrDefault((LantavoFeature x) => x.Key == "MonoPrintForTouch");
				using (IEnumerator<LantavoRole> enumerator = lantavoAccountingContext.DbRoles.Include((LantavoRole x) => x.Features).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LantavoRole lantavoRole = enumerator.Current;
						if (lantavoRole.Features.Any((LantavoFeature x) => x.Key == colorPrintFeature.Key) && !lantavoRole.Features.Any((LantavoFeature x) => x.Key == colorPrintForTouchFeature.Key))
						{
							lantavoRole.Features.Add(colorPrintForTouchFeature);
						}
						if (lantavoRole.Features.Any((LantavoFeature x) => x.Key == monoPrintFeature.Key) && !lantavoRole.Features.Any((LantavoFeature x) => x.Key == monoPrintForTouchFeature.Key))
						{
							lantavoRole.Features.Add(monoPrintForTouchFeature);
						}
					}
				}
				lantavoAccountingContext.SaveChanges();
			}
		}

		/// <summary>
		/// Every feature is first reactivated. Then: keys in reassignable become inactive and
		/// non-reassignable, keys in nonReassignable become non-reassignable, and CreateMedia
		/// becomes reassignable. For example, "ViewHistory" ends up inactive and non-reassignable,
		/// "Cc" active and non-reassignable, and any other key active with its reassignable flag
		/// unchanged.
		/// </summary>
		private void UpdateOldBasicFeatures()
		{
			List<string> reassignable = new List<string>
			{
				"Ccx",
				"Cpx",
				"Linearization",
				"CreateJob",
				"ViewHistory",
				"ViewMainQueue",
				"ViewPrinterStatus",
				"ViewPreviewPane",
				"ConnectionSetting",
				"PageSizePreset",
				"PrintQualityPreset",
				"ScanQualityPreset",
				"StampPreset",
				"ScalingPreset",
				"HpglPreset",
				"PsPreset",
				"MediaTagAdmin",
				"EnableVirtualMedia"
			};
			List<string> nonReassignable = new List<string>
			{
				"Cc",
				"Cp",
				"Cs",
				"Mc",
				"Mp",
				"Ms",
				"Pdf",
				"Hpgl",
				"Raster",
				"AdvanceJob",
				"Folding",
				"AccountingAdmin",
				"AutoCad",
				"Nesting",
				"Paneling",
				"AoiEditor"
			};
			List<string> madeReassignable = new List<string>
			{
				"CreateMedia"
			};
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				foreach (LantavoFeature lantavoFeature in lantavoAccountingContext.DbFeatures)
				{
					lantavoFeature.IsActive = true;
					if (reassignable.Contains(lantavoFeature.Key))
					{
						lantavoFeature.IsActive = false;
						lantavoFeature.IsReassignable = false;
					}
					if (nonReassignable.Contains(lantavoFeature.Key))
					{
						lantavoFeature.IsReassignable = false;
					}
					if (madeReassignable.Contains(lantavoFeature.Key))
					{
						lantavoFeature.IsReassignable = true;
					}
				}
				lantavoAccountingContext.SaveChanges();
			}
		}

		/// <summary>
		/// Adds the Project and Department tags and expects them to get ids 1 and 2, the ids
		/// ReadSetting uses for the job-number and description restrictions. Any other id is traced
		/// as an error. The tags are then reloaded and the settings re-read with a reset, so those
		/// restrictions take effect.
		/// </summary>
		private void SeedAccountingTags()
		{
			LantavoAccountingTag accountingTagOne = new LantavoAccountingTag
			{
				DisplayName = "Project"
			};
			LantavoAccountingTag accountingTagTwo = new LantavoAccountingTag
			{
				DisplayName = "Department"
			};
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				lantavoAccountingContext.DbAccountingTags.Add(accountingTagOne);
				lantavoAccountingContext.DbAccountingTags.Add(accountingTagTwo);
				lantavoAccountingContext.SaveChanges();
				if (accountingTagOne.Id != 1)
				{
					LantavoTracer.TraceError("The Accounting Tag One has not been seeded with Id {0}! Accounting logging might not work!", 1);
				}
				if (accountingTagTwo.Id != 2)
				{
					LantavoTracer.TraceError("The Accounting Tag Two has not been seeded with Id {0}! Accounting logging might not work!", 2);
				}
			}
			RefreshTags();
			ReadSetting(true);
		}

		/// <summary>
		/// Builds the four built-in roles from every stored feature. For example, ServiceMode goes
		/// to ServiceTechnician only, UserAdmin to ServiceTechnician and Administrator, and Pdf to
		/// all four. Existing roles with the same name have their feature lists replaced, and all
		/// changes are committed together.
		/// </summary>
		private void SeedRoles()
		{
			LantavoRole anonymousRole = new LantavoRole
			{
				DisplayName = "Anonymous",
				LocalizationKey = "Role_Anonymous_Name"
			};
			LantavoRole administratorRole = new LantavoRole
			{
				DisplayName = "Administrator",
				LocalizationKey = "Role_Administrator_Name"
			};
			LantavoRole serviceTechnicianRole = new LantavoRole
			{
				DisplayName = "ServiceTechnician",
				LocalizationKey = "Role_ServiceTechnician_Name"
			};
			LantavoRole userRole = new LantavoRole
			{
				DisplayName = "User",
				LocalizationKey = "Role_User_Name"
			};
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				using (IEnumerator<LantavoFeature> enumerator = lantavoAccountingContext.DbFeatures.ToList<LantavoFeature>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LantavoFeature lantavoFeature = enumerator.Current;
						if (_featuresOnlyForService.Contains(lantavoFeature.Key))
						{
							serviceTechnicianRole.Features.Add(lantavoFeature);
						}
						else if (_featuresOnlyForAdminOrHigher.Contains(lantavoFeature.Key))
						{
							serviceTechnicianRole.Features.Add(lantavoFeature);
							administratorRole.Features.Add(lantavoFeature);
						}
						else if (_featuresOnlyForUserOrHigher.Contains(lantavoFeature.Key))
						{
							serviceTechnicianRole.Features.Add(lantavoFeature);
							administratorRole.Features.Add(lantavoFeature);
							userRole.Features.Add(lantavoFeature);
						}
						else
						{
							serviceTechnicianRole.Features.Add(lantavoFeature);
							administratorRole.Features.Add(lantavoFeature);
							userRole.Features.Add(lantavoFeature);
							anonymousRole.Features.Add(lantavoFeature);
						}
					}
				}
				LantavoUserAccountingManager.AddOrUpdateRole(serviceTechnicianRole, lantavoAccountingContext);
				LantavoUserAccountingManager.AddOrUpdateRole(administratorRole, lantavoAccountingContext);
				LantavoUserAccountingManager.AddOrUpdateRole(anonymousRole, lantavoAccountingContext);
				LantavoUserAccountingManager.AddOrUpdateRole(userRole, lantavoAccountingContext);
				lantavoAccountingContext.SaveChanges();
			}
		}

		/// <summary>
		/// Matches roles by exact display name. For an existing role only the feature list is
		/// replaced and the new role object is dropped; otherwise the new role is added to the
		/// context.
		/// </summary>
		private static void AddOrUpdateRole(LantavoRole role, LantavoAccountingContext context)
		{
			LantavoRole lantavoRole = (from x in context.DbRoles.Include((LantavoRole x) => x.Features)
				where x.DisplayName == role.DisplayName
				select x).FirstOrDefault<LantavoRole>();
			if (lantavoRole != null)
			{
				LantavoNewTools.ClearAndAdd<LantavoFeature>(lantavoRole.Features, role.Features);
				return;
			}
			context.DbRoles.Add(role);
		}

		/// <summary>
		/// Creates the Administrator user with the Administrator role, and the Service user with
		/// both the Administrator and ServiceTechnician roles. Each password is turned into
		/// credentials and then cleared before saving. Single throws if either role is missing, so
		/// SeedRoles must run first.
		/// </summary>
		private void SeedUsers()
		{
			LantavoUser administrator = new LantavoUser
			{
				FirstName = "Administrator",
				LastName = "Administrator",
				DisplayName = "Administrator",
				Email = string.Empty,
				CardNumber = string.Empty,
				Password = "<ADMIN_DEFAULT_PASSWORD>",
				CreatedAt = DateTime.Now,
				Language = ""
			};
			UserAuthenticationService.CreateCredentials(administrator);
			administrator.Password = null;
			LantavoUser serviceUser = new LantavoUser
			{
				FirstName = "Service",
				LastName = "Technician",
				DisplayName = "Service",
				Email = string.Empty,
				CardNumber = string.Empty,
				Password = "<SERVICE_DEFAULT_PASSWORD>",
				CreatedAt = DateTime.Now,
				Language = ""
			};
			UserAuthenticationService.CreateCredentials(serviceUser);
			serviceUser.Password = null;
			using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
			{
				List<LantavoRole> roles = lantavoAccountingContext.DbRoles.ToList<LantavoRole>();
				administrator.Roles.Add(roles.Single((LantavoRole x) => x.DisplayName == "Administrator"));
				lantavoAccountingContext.DbUsers.Add(administrator);
				serviceUser.Roles.Add(roles.Single((LantavoRole x) => x.DisplayName == "Administrator"));
				serviceUser.Roles.Add(roles.Single((LantavoRole x) => x.DisplayName == "ServiceTechnician"));
				lantavoAccountingContext.DbUsers.Add(serviceUser);
				lantavoAccountingContext.SaveChanges();
			}
		}

		private void SeedDummyItems()
		{
		}

		private void SeedDummyItems<TItem, TExtra>(int itemsCount, Func<LantavoAccountingContext, DbSet<TItem>> dbSetSelctor, Func<LantavoAccountingContext, TExtra> extraSelctor, string dummyName, int numberPlaces, bool withTotal, int letterPlaces, Func<string, string, int, TExtra, TItem> constructor) where TItem : class
		{
		}

		/// <summary>
		/// Clears the cache first, so after an EntityException it stays empty and the error is only
		/// traced. Other exceptions, including SqlException, reach the caller.
		/// </summary>
		private void RefreshTags()
		{
			this._tags.Clear();
			try
			{
				using (LantavoAccountingContext lantavoAccountingContext = new LantavoAccountingContext())
				{
					foreach (LantavoAccountingTag current in lantavoAccountingContext.DbAccountingTags)
					{
						this._tags.Add(current);
					}
				}
			}
			catch (EntityException)
			{
				LantavoTracer.TraceInfo("Cannot initialize tags, database could not be opened.");
			}
		}

		/// <summary>
		/// For each tag, looks for its CSV file. After a successful import, the tag's stored items
		/// are replaced by the imported ones and the file is deleted, so each file is used once. A
		/// failed import leaves both the file and the existing items in place. An exception is
		/// traced, and the loop moves on to the next tag.
		/// </summary>
		private void SeedAccountingItemsFromFiles()
		{
			foreach (LantavoAccountingTag current in this._tags)
			{
				try
				{
					string filePath = LantavoNewToolsPortable.InvariantFormat(this._accountingItemsFilePathPattern, new object[]
					{
						current.Id
					});
					if (File.Exists(filePath))
					{
						bool canceled;
						bool importWarning;
						IReadOnlyList<LantavoAccountingItem> importedItems;
						if (LantavoImportExportTools.TryImportFromCsv<LantavoAccountingItem>(filePath, out importedItems, out canceled, out importWarning, null, new Func<string, char, char, Tuple<LantavoAccountingItem, bool>>(LantavoImportExportTools.ConvertAccountingItemFromLine)))
						{
							this.DoDeleteAllAccountingItems(current.Id);
							// Imported items flagged as deleted go through the delete path instead
							// of being saved.
							this.SaveAccountingItems(importedItems, current.Id);
							File.Delete(filePath);
						}
						if (importWarning)
						{
							LantavoTracer.TraceWarning("Some items could not be imported completely for '{0}'.", new object[]
							{
								current.DisplayName
							});
						}
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}
		}

		/// <summary>
		/// Only the first call does any work. The handler is removed before FinalSalt and Dispose,
		/// so any salt-change event raised from then on no longer reaches this manager.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.Disposed)
			{
				if (disposing)
				{
					if (this._masterSecretServerProvider != null)
					{
						this._masterSecretServerProvider.Dispose();
					}
					if (this._masterSecretClientProvider != null)
					{
						this._masterSecretClientProvider.Dispose();
					}
					if (this._changingSessionSalt != null)
					{
						this._changingSessionSalt.SessionSaltChanged -= new EventHandler<EventArgs>(this.ChangingSessionSalt_SessionSaltChanged);
						this._changingSessionSalt.FinalSalt();
						this._changingSessionSalt.Dispose();
					}
				}
				this.Disposed = true;
			}
		}

		[LantavoTraceEntryExit]
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private LantavoUser CreateDummyUser(string name, string suffix, int index, object extra)
		{
			LantavoUser lantavoUser = new LantavoUser
			{
				DisplayName = name.First<char>().ToString(CultureInfo.InvariantCulture) + "_" + suffix,
				FirstName = "Number" + index,
				LastName = "Dummy",
				Email = string.Empty,
				CardNumber = string.Empty,
				Password = "dummy",
				CreatedAt = DateTime.Now,
				Language = "en-US"
			};
			this.UserAuthenticationService.CreateCredentials(lantavoUser);
			return lantavoUser;
		}

		private LantavoAccountingItem CreateDummyAccountingItem(string name, string suffix, int index, LantavoAccountingTag tag)
		{
			LantavoAccountingItem lantavoAccountingItem = new LantavoAccountingItem
			{
				DisplayName = name.First<char>().ToString(CultureInfo.InvariantCulture) + "_" + suffix,
				AccountingTag = tag,
				IsActive = true
			};
			this.AccountingItemAuthenticationService.CreateCredentials(lantavoAccountingItem);
			return lantavoAccountingItem;
		}
	}
}
