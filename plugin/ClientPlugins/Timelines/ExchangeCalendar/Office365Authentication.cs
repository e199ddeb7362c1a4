/*
 * Gets Microsoft identity tokens through MSAL and hands each result, together with the serialized
 * token cache, to a shared credentials object. A silent refresh starts from the cache bytes stored
 * in the credentials and loads them when MSAL reads its cache. If MSAL says user interaction is
 * required, it falls back to interactive sign-in. After each cache access, a hook copies the cache
 * into a field whenever it has changed, and that field is what gets passed on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials globalCredentials;
        /// <summary>
        /// Holds the MSAL V3 cache bytes shared by LoadCache and SaveCache, and is passed on with
        /// every result.
        /// </summary>
        private byte[] serializedCache;
        private const string cacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            IPublicClientApplication application = PublicClientApplicationBuilder.Create("f45c71dd-05f7-4185-8bd6-5ca178f2151b")
                .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                .Build();
            // This is registered before acquiring so the new token's cache state reaches
            // serializedCache before SetGlobalCredentials reads it.
            application.UserTokenCache.SetAfterAccess(SaveCache);
            var result = await application.AcquireTokenInteractive(new string[] { "profile" }).ExecuteAsync();
            globalCredentials.SetGlobalCredentials(result, serializedCache, "AuthenticateAsync()");
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // This is loaded before branching, so both the interactive and the silent path
                // start from the stored cache.
                serializedCache = globalCredentials.SerializedTokenCache;
                if (shouldAuthenticate)
                {
                    await this.AuthenticateAsync().ConfigureAwait(false);

                    return;
                }

                IPublicClientApplication application = PublicClientApplicationBuilder.Create("f45c71dd-05f7-4185-8bd6-5ca178f2151b")
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .Build();
                application.UserTokenCache.SetBeforeAccess(LoadCache);
                var accounts = await application.GetAccountsAsync().ConfigureAwait(false);
                application.UserTokenCache.SetAfterAccess(SaveCache);
                // With no cached account, FirstOrDefault gives null, which MSAL reports as
                // MsalUiRequiredException, handled below.
                var result = await application.AcquireTokenSilent(new string[] { "profile" }, accounts.FirstOrDefault()).ExecuteAsync();
                globalCredentials.SetGlobalCredentials(result, serializedCache, "RefreshTokenSilentlyAsync()");
            }
            catch (Exception ex)
            {
                // Only the interaction-required case is recovered, by signing in interactively;
                // any other failure is logged and rethrown.
                if (ex is MsalUiRequiredException == false)
                {
                    ApplicationLog.WriteError(ex);
                    throw;
                }
                else
                {
                    await this.AuthenticateAsync().ConfigureAwait(false);
                }
            }
        }

        private void LoadCache(TokenCacheNotificationArgs args)
        {
            if (serializedCache != null)
            {
                try
                {
                    // Bytes that fail as MSAL V3 are retried as ADAL V3; a second failure is only
                    // logged, leaving the cache empty.
                    args.TokenCache.DeserializeMsalV3(serializedCache, false);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(serializedCache);
                    }
                    catch (Exception ex2)
                    {
                        ApplicationLog.WriteError(ex2);
                    }
                }
            }
        }

        private void SaveCache(TokenCacheNotificationArgs args)
        {
            // Reads that changed nothing are skipped, so serializedCache keeps its last bytes.
            if (args.HasStateChanged)
            {
                serializedCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
