/*
 * Exposes a WCF service that WCF creates once per client session, lets that session's calls run
 * concurrently and requires ordered message delivery. The constructor only passes the injected
 * managers to the base class. The two overrides deal with user sign-in.
 * ServiceAuthenticateUserAsync attaches the Windows identity of the WCF security context to the
 * caller's credentials before the base class handles them. ServiceRequestUserAuthenticationAsync
 * runs an SSPI handshake over several round trips: the server object for one handshake is kept in
 * the per-session _sspiServerManager between calls and found again through the id sent back to the
 * client. Once the handshake reaches Connected, the user is authenticated through
 * UserAccountingManager.
 */
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.SspiClientServer;
using De.Lantavo.Exceptions;
using Ninject;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Service der Plattformkomponente
    /// </summary>
    [LantavoServerErrorHandlerBehavior]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [DeliveryRequirements(RequireOrderedDelivery = true)]
    public sealed class LantavoServerCore : LantavoServerCoreBase, IDisposable
    {
        #region ***** PrivateMembers  ****************************************************
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Created together with the service instance, so with PerSession it lives as long as the
        /// client session. It holds the SSPI servers of handshakes that are still in progress
        /// between round trips. Because ConcurrencyMode.Multiple is set, concurrent calls of the
        /// same session share this manager.
        /// </summary>
        private readonly LantavoSspiServerManager _sspiServerManager = new LantavoSspiServerManager();
        #endregion ***** PrivateMembers  ************************************************


        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerCore" /> class.
        /// </summary>
        /// <param name="providers">The providers.</param>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="scanQualityPresetManager">The scan quality preset manager.</param>
        /// <param name="stampPresetManager">The stamp preset manager.</param>
        /// <param name="stampImageManager">The stamp image manager.</param>
        /// <param name="imagePresetManager">The image preset manager.</param>
        /// <param name="fontPresetManager">The font preset manager.</param>
        /// <param name="pageSizeManager">The page size manager.</param>
        /// <param name="templateManager">The template manager.</param>
        /// <param name="mailboxManager">The mailbox manager.</param>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="printServiceManager">The print service manager.</param>
        /// <param name="targetManager">The target manager.</param>
        /// <param name="mediaManager">The media manager.</param>
        /// <param name="licenseManager">The license manager.</param>
        /// <param name="tagManager">The tag manager.</param>
        /// <param name="engineJobManager">The engine job manager.</param>
        /// <param name="previewManager">The preview manager.</param>
        /// <param name="printQualityPresetManager">The print quality preset manager.</param>
        /// <param name="foldingPresetManager">The folding manager.</param>
        /// <param name="colorProfileManager">The color profile manager.</param>
        /// <param name="scalingPlacementPresetManager">The scaling placement preset manager.</param>
        /// <param name="hpglPresetManager">The HPGL preset manager.</param>
        /// <param name="postscriptPresetManager">The postscript preset manager.</param>
        /// <param name="notificationManager">The notification manager.</param>
        /// <param name="softwareUpdateManager">The software update manager.</param>
        /// <param name="scannerManager">The scanner manager.</param>
        /// <param name="userAccountingManager">The user accounting manager.</param>
        /// <param name="hotFolderPresetManager">The hot folder preset manager.</param>
        /// <param name="powerSaveManager">The power save manager.</param>
        /// <param name="emailPrintPresetManager">The email preset manager.</param>
        /// <param name="graphicsEngineManager">The graphics engine manager.</param>
        /// <param name="logFileManager">The log file manager.</param>
        /// <param name="accountingLogManager">The accounting log manager.</param>
        /// <param name="fileFormatOutputPresetManager">The file format output preset manager.</param>
        /// <param name="technicalLabelPresetManager">The technical label preset manager.</param>
        [Inject]
        public LantavoServerCore(ILantavoProviders providers, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager,
            ILantavoPresetManager<LantavoScanQualityPreset> scanQualityPresetManager, ILantavoStampPresetManager stampPresetManager,
            ILantavoStampImageManager stampImageManager, ILantavoImagePresetManager imagePresetManager,
            ILantavoPresetManager<LantavoFontEntry> fontPresetManager, ILantavoPageSizeManager pageSizeManager,
            ILantavoTemplateManager templateManager, IMidaNorManager mailboxManager, ILantavoJobManager jobManager, ILantavoFileRoutingManager fileRoutingManager,
            ILantavoFileTransferManager fileTransferManager,ILantavoFileDetailManagerOffline fileDetailManagerOffline, ILantavoFileDetailManager fileDetailManager, ILantavoPrintServiceManager printServiceManager,
            ILantavoTargetManager targetManager, ILantavoMediaManager mediaManager, ILantavoLicenseManager licenseManager,
            ILantavoTagManager tagManager, ILantavoEngineJobManager engineJobManager,
            ILantavoPreviewManager previewManager, ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager, ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager,
            ILantavoPresetManager<LantavoColorProfile> colorProfileManager, ILantavoPresetManager<LantavoScalingPlacementPreset> scalingPlacementPresetManager,
            ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager, ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager,
            ILantavoNotificationManager notificationManager, ILantavoSoftwareUpdateManager softwareUpdateManager, ILantavoScannerManager scannerManager, ILantavoUserAccountingManager userAccountingManager,
            ILantavoPresetManager<LantavoHotFolderPreset> hotFolderPresetManager, ILantavoPowerSaveManager powerSaveManager, ILantavoPresetManager<LantavoEmailPrintPreset> emailPrintPresetManager,
            ILantavoGraphicsEngineManager graphicsEngineManager, ILantavoLogFileManager logFileManager, ILantavoAccountingLogManager accountingLogManager, ILantavoPresetManager<LantavoFileFormatOutputPreset> fileFormatOutputPresetManager, ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager)
            : base(
                providers: providers,
                   sessionManager: sessionManager,
                   settingManager: settingManager,
                   scanQualityPresetManager: scanQualityPresetManager,
                   stampPresetManager: stampPresetManager,
                   stampImageManager: stampImageManager,
                   imagePresetManager: imagePresetManager,
                   fontPresetManager: fontPresetManager,
                   pageSizeManager: pageSizeManager,
                   templateManager: templateManager,
                   mailboxManager: mailboxManager,
                   jobManager: jobManager,
                   fileRoutingManager: fileRoutingManager,
                   fileTransferManager: fileTransferManager,
                   fileDetailManagerOffline: fileDetailManagerOffline,
                   fileDetailManager:fileDetailManager,
                   printServiceManager: printServiceManager,
                   targetManager: targetManager,
                   mediaManager: mediaManager,
                   licenseManager: licenseManager,
                   tagManager: tagManager,
                   engineJobManager: engineJobManager,
                   previewManager: previewManager,
                   printQualityPresetManager: printQualityPresetManager,
                   foldingPresetManager: foldingPresetManager,
                   colorProfileManager: colorProfileManager,
                   scalingPlacementPresetManager: scalingPlacementPresetManager,
                   hpglPresetManager: hpglPresetManager,
                   postscriptPresetManager: postscriptPresetManager,
                   notificationManager: notificationManager,
                   softwareUpdateManager: softwareUpdateManager,
                   scannerManager: scannerManager,
                   userAccountingManager: userAccountingManager,
                   hotFolderPresetManager: hotFolderPresetManager,
                   powerSaveManager: powerSaveManager,
                   emailPrintPresetManager: emailPrintPresetManager,
                   graphicsEngineManager: graphicsEngineManager,
                   logFileManager: logFileManager,
                   accountingLogManager: accountingLogManager,
                   fileFormatOutputPresetManager: fileFormatOutputPresetManager, technicalLabelPresetManager: technicalLabelPresetManager)
        {
        }

        #region ***** Override Method  ************************************************

        /// <summary>
        /// Copies an authenticated Windows identity from the WCF security context into the
        /// credentials, then always defers to the base implementation.
        /// </summary>
        public override Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials)
        {
            // Logs only whether a security context exists, not its content.
            LantavoTracer.TraceInfo("ServiceSecurityContext.Current: '" + (ServiceSecurityContext.Current != null ? "not null" : "null") + "'");

            // With no security context the credentials go to the base class unchanged.
            if (ServiceSecurityContext.Current != null)
            {
                var windowsIdentity = ServiceSecurityContext.Current.WindowsIdentity;

                LantavoTracer.TraceInfo("ServiceSecurityContext.Current.WindowsIdentity: '" + (windowsIdentity != null ? windowsIdentity.Name : "null") + "'");

                // The identity is attached only if credentials were passed and the context carries
                // an authenticated Windows identity. The warning below is also logged when
                // credentials exist but the identity is missing or not authenticated.
                if (credentials != null && windowsIdentity != null && windowsIdentity.IsAuthenticated)
                {
                    credentials.AuthenticatedIdentity = windowsIdentity;

                    if (credentials.AuthenticatedIdentity != null)
                    {
                        LantavoTracer.TraceInfo("WindowsIdentity:");
                        LantavoTracer.TraceInfo("  Name=" + credentials.AuthenticatedIdentity.Name);
                        LantavoTracer.TraceInfo("  IsAuthenticated={0}", credentials.AuthenticatedIdentity.IsAuthenticated);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("no credentials found");
                }
            }

            // Called on every path, whether or not an identity was attached.
            return base.ServiceAuthenticateUserAsync(credentials);
        }

        /// <summary>
        /// Performs one round of an SSPI handshake. The first request carries no SspiServerId and
        /// starts a new server. Each later request sends back the id from the previous result,
        /// until the state becomes Connected or Faulted. Returns null when there is no current
        /// session, no server, or an exception.
        /// </summary>
        public override async Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> ServiceRequestUserAuthenticationAsync(LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest)
        {
            LantavoTracer.TraceInfo(string.Empty);

            // Without a current session the method returns null before any SSPI server is created
            // or looked up.
            if (!this.TryGetCurrentSessionInfo(out LantavoSessionInfo currentSession, methodName: nameof(ServiceRequestUserAuthenticationAsync)))
            {
                return null;
            }

            // The handshake work runs on a thread-pool task. ConfigureAwait(false) keeps the
            // continuation off the captured context.
            return await Task.Run(() =>
            {
                LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer> result = null;

                try
                {
                    // A missing id marks the first round, so a new server is created. An id means
                    // a handshake that is already in progress and must be continued. A lookup that
                    // finds no server leaves this variable null, and that case is handled below.
                    LantavoSspiServer sspiServer = null;
                    if (!authenticationRequest.SspiServerId.HasValue)
                    {
                        // create new
                        sspiServer = _sspiServerManager.CreateServer();
                    }
                    else
                    {
                        // get existing
                        sspiServer = _sspiServerManager.TryGetServer(authenticationRequest.SspiServerId.Value);
                    }

                    // If no server was created or found, result stays null and is returned as
                    // null.
                    if (sspiServer != null)
                    {
                        LantavoTracer.TraceInfo("SspiServer-ID: " + sspiServer.Identifier.ToString());
                                        
                        // A server whose handshake has already ended, successfully or not, gets a
                        // fresh context. The incoming request then starts a new handshake instead
                        // of being fed into a finished one.
                        if (sspiServer.AuthenticationHandshakeState == LantavoAuthenticationHandshakeState.AHS_Connected || sspiServer.AuthenticationHandshakeState == LantavoAuthenticationHandshakeState.AHS_Faulted)
                        {
                            sspiServer.RenewContext();
                        }

                        // The server turns the client's token into the reply container. The id is
                        // stamped on it afterwards so the client can name the same server in its
                        // next request.
                        result = sspiServer.ProcessRequest(authenticationRequest);
                        result.SspiServerId = sspiServer.Identifier;

                        // The state after processing decides whether the server is kept for
                        // another round or released now.
                        switch (sspiServer.AuthenticationHandshakeState)
                        {
                            // Handshake finished: the SSPI context now yields the client's Windows
                            // identity, which is used to sign the user in.
                            case LantavoAuthenticationHandshakeState.AHS_Connected:
                                LantavoTracer.TraceInfo("sspiServer.Connected");
                                // authentication successful
                                LantavoTracer.TraceInfo("AuthorityName: " + sspiServer.Context.AuthorityName);
                                LantavoTracer.TraceInfo("ContextUserName: " + sspiServer.Context.ContextUserName);

                                // The identity comes from the SSPI server, not from the WCF
                                // security context used in ServiceAuthenticateUserAsync.
                                var windowsIdentity = sspiServer.WindowsIdentity;
                                if (windowsIdentity != null)
                                {
                                    LantavoTracer.TraceInfo("WindowsIdentity:");
                                    LantavoTracer.TraceInfo("  Name='" + windowsIdentity.Name + "'");
                                    LantavoTracer.TraceInfo("  IsAuthenticated={0}", windowsIdentity.IsAuthenticated);
                                    LantavoTracer.TraceInfo("  IsGuest={0}", windowsIdentity.IsGuest);
                                    LantavoTracer.TraceInfo("  IsSystem={0}", windowsIdentity.IsSystem);
                                    LantavoTracer.TraceInfo("  IsAnonymous={0}", windowsIdentity.IsAnonymous);                                    

                                    // Only the second tuple element, the user name, is used, as
                                    // the credential Identifier. The other parts of the split
                                    // account name are discarded.
                                    var (_, userName, _, domainName) = LantavoCredentialHelper.GetUserNameAndDomainNameFromAccountName(windowsIdentity.Name);

                                    // Fresh credentials are built here, because the handshake
                                    // request carries no credential that could receive the
                                    // identity.
                                    var credentials = new LantavoCredential
                                    {
                                        AuthenticatedIdentity = windowsIdentity,
                                        Identifier = userName
                                    };

                                    // Authentication is tied to the session found at the start. A
                                    // null payload means the user could not be authenticated. The
                                    // result is still returned, with an empty payload.
                                    result.Payload = this.UserAccountingManager.AuthenticateUser(credentials, currentSession);

                                    if (result.Payload != null)
                                    {
                                        LantavoTracer.TraceInfo("authentication successful '" + result.Payload?.User?.DisplayName + "'");
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("authentication not possible");
                                    }
                                }
                                else
                                {
                                    // If the identity is missing, the result is returned with no
                                    // payload set by this method.
                                    LantavoTracer.TraceWarning("Determining WindowsIdentity failed");
                                }

                                // The server is released once the handshake has completed, whether
                                // or not the user was authenticated. The same id cannot be used to
                                // continue the handshake.
                                _sspiServerManager.DisposeServer(sspiServer);
                                break;

                            // A failed handshake releases its server. The container that
                            // ProcessRequest produced is still returned to the client.
                            case LantavoAuthenticationHandshakeState.AHS_Faulted:
                                LantavoTracer.TraceInfo("sspiServer.Faulted");
                                _sspiServerManager.DisposeServer(sspiServer);
                                break;

                            // The handshake needs another round trip. The server stays in the
                            // manager so the client's next request, carrying this id, can continue
                            // it.
                            case LantavoAuthenticationHandshakeState.AHS_Initializing:
                                LantavoTracer.TraceInfo("sspiServer.Initializing");
                                break;                            

                            // Any other state is treated as an error and the server is released.
                            // The result is still returned.
                            default:
                                LantavoTracer.TraceError("sspiServer: unexpected");
                                _sspiServerManager.DisposeServer(sspiServer);
                                break;
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceError("no sspiServer available");
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = null;
                }

                return result;
            }).ConfigureAwait(false);
        }

        #endregion ***** Override Method  ************************************************


        #region ***** IDisposable  ****************************************************

        /// <summary>
        /// On the first call with disposing true, it disposes the SSPI server manager. Later calls
        /// only see _disposed and return.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_sspiServerManager != null)
                    {
                        // Disposing the manager releases the SSPI servers that this session still
                        // holds.
                        _sspiServerManager.Dispose();
                    }
                }

                // Set even when disposing is false, so managed resources are then never released
                // by this method.
                _disposed = true;
            }
        }

        /// <summary>
        /// Public entry point of the dispose pattern: it releases managed resources through
        /// Dispose(true). GC.SuppressFinalize then removes the instance from finalization, because
        /// cleanup has already been done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion ***** IDisposable  ************************************************

    }
}
