/*
 * Reads subscribers from an LDAP directory through the Novell LDAP client. The constructors fill
 * LDAPSettings from environment variables, a JSON file or a given object, then InitializeReader
 * validates host and path and opens the connection. When both credentials are given, it upgrades
 * the connection with StartTLS and binds. QuerySubscribersAsync runs one subtree search, maps each
 * entry with the LDAP Subscriber model and then disconnects, so the connection opened in the
 * constructor serves a single query.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using static Daldavex.Messaging.Synchronizer.Core.Engine;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Reader;
using Daldavex.Messaging.Synchronizer.Readers.LDAP.Models;
using Novell.Directory.Ldap;
using Subscriber = Daldavex.Messaging.Synchronizer.Readers.LDAP.Models.Subscriber;

namespace Daldavex.Messaging.Synchronizer.Readers.LDAP
{
    public class LDAPReader : ISubscribersReader
    {
        private readonly LDAPSettings _settings;
        /// <summary>
        /// Opened by InitializeReader and closed at the end of QuerySubscribersAsync.
        /// </summary>
        private LdapConnection _ldapConnection;

        public LDAPReader()
        {
            _settings = LDAPSettings.BuildFromEnvironmentVariables();
            InitializeReader();
        }

        public LDAPReader(string configurationsFilePath)
        {
            _settings = LDAPSettings.BuildFromFile(configurationsFilePath);
            InitializeReader();
        }

        public LDAPReader(LDAPSettings settings)
        {
            _settings = settings;
            InitializeReader();
        }

        /// <summary>
        /// Host and Path must be non-empty or InvalidDataException is thrown before any connection
        /// is tried; Port is not checked here because the settings builders already fall back to
        /// 389.
        /// </summary>
        private void InitializeReader()
        {
            if (string.IsNullOrEmpty(_settings.Host))
            {
                throw new InvalidDataException("Host setting is required");
            }

            if (string.IsNullOrEmpty(_settings.Path))
            {
                throw new InvalidDataException("Path setting is required");
            }

            _ldapConnection = new LdapConnection();
            
            Logger.WriteLine($"| INFO | LDAPReader > InitializeReader > Connecting to {_settings.Host}:{_settings.Port}...");
            // Connects in plain text on the given port; encryption, when used, comes afterwards
            // from StartTls.
            _ldapConnection.Connect(_settings.Host, _settings.Port);
            Logger.WriteLine("| INFO | LDAPReader > InitializeReader > Connection success");

            // Both Username and Password must be set to bind; if either is empty the search runs
            // on the unauthenticated connection. The bind runs over TLS, and a failed one closes
            // the connection.
            if (!string.IsNullOrEmpty(_settings.Username) && !string.IsNullOrEmpty(_settings.Password))
            {
                Logger.WriteLine($"| INFO | LDAPReader > InitializeReader > Authenticating user {_settings.Username}...");
                try
                {
                    _ldapConnection.StartTls();
                    _ldapConnection.Bind(_settings.Username, _settings.Password);
                }
                catch
                {
                    _ldapConnection.Disconnect();
                    throw;
                }
                Logger.WriteLine("| INFO | LDAPReader > InitializeReader > Authentication success");
            }
        }

        /// <summary>
        /// Not asynchronous despite the Task return type: the search blocks the caller and the
        /// finished list is wrapped with Task.FromResult.
        /// </summary>
        public Task<List<Core.Models.Subscriber>> QuerySubscribersAsync()
        {
            var ldapSubscribers = new List<Core.Models.Subscriber>();

            Logger.WriteLine("| INFO | LDAPReader > QuerySubscribersAsync > Searching...");
            try
            {
                // Searches the whole subtree below Path with the configured filter, asking only
                // for the listed attributes together with their values (typesOnly is false).
                var ldapSearchResults = 
                    _ldapConnection.Search(
                        _settings.Path,
                        LdapConnection.ScopeSub,
                        _settings.SearchFilter,
                        _settings.UserAttributes,
                        false);
                
                Logger.WriteLine("| INFO | LDAPReader > QuerySubscribersAsync > Parsing result...");
                // An LdapException from reading or mapping one entry is logged and only that entry
                // is skipped; any other exception type ends the loop and propagates once the
                // finally block has disconnected.
                while (ldapSearchResults.HasMore())
                {
                    try
                    {
                        var ldapEntry = ldapSearchResults.Next();
                        // Domain is used only for the email fallback when an entry has no mail
                        // attribute; a null entry would be added as a null subscriber.
                        ldapSubscribers.Add(Subscriber.MakeOne(ldapEntry, _settings.Domain));
                    }
                    catch (LdapException ldapException)
                    {
                        Logger.WriteLine($"| WARN | LDAPReader > QuerySubscribersAsync > Building subscriber > {ldapException.LdapErrorMessage}");
                    }
                }
            }
            finally
            {
                // The connection is closed also when Search or HasMore throws.
                _ldapConnection.Disconnect();
            }
                
            Logger.WriteLine($"| INFO | LDAPReader > QuerySubscribersAsync > {ldapSubscribers.Count} subscribers found");

            return Task.FromResult(ldapSubscribers);
        }
    }
}
