// Stand-in for the Novell LDAP client (no registry serves it here): only the members that
// LDAPReader calls, handing the work on to System.DirectoryServices.Protocols.
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap
{
    public class LdapConnection
    {
        public const int ScopeSub = 2;

        private Protocols.LdapConnection _connection;

        /// <summary>
        /// Opens the connection with an anonymous bind, so a bad host fails here.
        /// </summary>
        public void Connect(string host, int port)
        {
            _connection = new Protocols.LdapConnection(new LdapDirectoryIdentifier(host, port)) { AuthType = AuthType.Anonymous };
            _connection.SessionOptions.ProtocolVersion = 3;
            _connection.Bind();
        }

        public void StartTls()
        {
            _connection.SessionOptions.StartTransportLayerSecurity(null);
        }

        public void Bind(string dn, string password)
        {
            _connection.AuthType = AuthType.Basic;
            _connection.Bind(new NetworkCredential(dn, password));
        }

        public LdapSearchResults Search(string searchBase, int scope, string filter, string[] attributes, bool typesOnly)
        {
            var request = new SearchRequest(searchBase, filter, (SearchScope)scope, attributes) { TypesOnly = typesOnly };
            // Failures surface as System.DirectoryServices.Protocols exceptions, and nothing here
            // throws this namespace's LdapException, whereas the Novell client throws its
            // LdapException, so catch blocks for it do not see these errors.
            var response = (SearchResponse)_connection.SendRequest(request);
            // All entries are read before Search returns, whereas the Novell client can fetch
            // results in batches as HasMore and Next are called.
            return new LdapSearchResults(response.Entries.Cast<SearchResultEntry>());
        }

        public void Disconnect()
        {
            _connection?.Dispose();
            _connection = null;
        }
    }

    public class LdapSearchResults
    {
        private readonly Queue<SearchResultEntry> _entries;

        internal LdapSearchResults(IEnumerable<SearchResultEntry> entries)
        {
            _entries = new Queue<SearchResultEntry>(entries);
        }

        public bool HasMore() => _entries.Count > 0;

        public LdapEntry Next() => new LdapEntry(_entries.Dequeue());
    }

    public class LdapEntry
    {
        private readonly SearchResultEntry _entry;

        internal LdapEntry(SearchResultEntry entry)
        {
            _entry = entry;
        }

        public LdapAttributeSet GetAttributeSet() => new LdapAttributeSet(_entry.Attributes.Values.Cast<DirectoryAttribute>());
    }

    /// <summary>
    /// Attribute names are compared case-insensitively, since servers may answer "objectguid".
    /// </summary>
    public class LdapAttributeSet
    {
        private readonly Dictionary<string, LdapAttribute> _attributes = new Dictionary<string, LdapAttribute>(StringComparer.OrdinalIgnoreCase);

        internal LdapAttributeSet(IEnumerable<DirectoryAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                _attributes[attribute.Name] = new LdapAttribute(attribute);
            }
        }

        public bool ContainsKey(string attributeName) => _attributes.ContainsKey(attributeName);

        public LdapAttribute GetAttribute(string attributeName) => _attributes.TryGetValue(attributeName, out var attribute) ? attribute : null;
    }

    public class LdapAttribute
    {
        private readonly DirectoryAttribute _attribute;

        internal LdapAttribute(DirectoryAttribute attribute)
        {
            _attribute = attribute;
        }

        public byte[] ByteValue => (byte[])_attribute.GetValues(typeof(byte[])).FirstOrDefault();

        public string StringValue => (string)_attribute.GetValues(typeof(string)).FirstOrDefault();
    }

    public class LdapException : Exception
    {
        public LdapException(string message) : base(message) { }

        public string LdapErrorMessage => Message;
    }
}
