using System;
using System.Collections.Generic;
using System.IO;
using EntityCache;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.AutoCompleteTextbox;
using PELDEBEX.Library.LogList;
using PELDEBEX.Utils.Common;

namespace EmailAddressCache
{
    /// <summary>
    /// Cached email addresses
    /// </summary>
    class EmailAddressCacheService : IEmailAddressCache
    {
        #region Constructors

        /// <summary>
        /// Singleton constructor
        /// </summary>
        private EmailAddressCacheService()
        {
        }

        /// <summary>
        /// Singleton accessor
        /// </summary>
        /// <returns>Instance of EmailAddressCacheService</returns>
        public static EmailAddressCacheService GetInstance()
        {
            // Lazy singleton with no locking, the same as the other services.
            return _instance ?? (_instance = new EmailAddressCacheService());
        }
        #endregion


        #region Private helpers

        /// <summary>
        /// Update EmailAddress & Collection from an IEnumerable of EmailAddressItems.
        /// </summary>
        /// <param name="emailAddresses">EmailAddress(es) to insert</param>
        private void InsertHelper(IEnumerable<EmailAddressItem> emailAddresses)
        {
            foreach (var emailAddress in emailAddresses)
            {
                var emailAddressString = emailAddress.Address;
                var emailAddressName = emailAddress.Name;
                // The lookup uses the address as key, while new entries are stored under
                // DisplayName. An entry made with a name may therefore be missed here and be added
                // a second time.
                if (_dictionaryEmailAddresses.ContainsKey(emailAddress.Address))
                {
                    // Update timestamp
                    var autoCompleteEntry = _dictionaryEmailAddresses[emailAddressString];

                    // If name is null/empty, get first MatchString (which, if it exists, is the lastname)
                    if (string.IsNullOrEmpty(emailAddressName) && autoCompleteEntry.MatchStrings.Length > 1)
                        emailAddressName = autoCompleteEntry.MatchStrings[1];

                    // Recording a Delete followed by an Insert in the MRU log moves the address to
                    // the most recent position, with the new timestamp.
                    var cacheItem = new EmailAddressCacheItem(DateTime.UtcNow, emailAddressName, emailAddressString);
                    _log.Insert(new LogEntry<EmailAddressCacheItem>(emailAddressString, LogType.Delete, cacheItem));
                    _log.Insert(new LogEntry<EmailAddressCacheItem>(emailAddressString, LogType.Insert, cacheItem));

                    autoCompleteEntry.Timestamp = cacheItem.Timestamp;
                }
                else
                {
                    // Insert both name & address
                    var cacheItem = new EmailAddressCacheItem(DateTime.UtcNow, emailAddressName, emailAddressString);
                    _logExternal.Insert(new LogEntry<string>(emailAddressString, LogType.Insert, emailAddressString));

                    // Name set?
                    AutoCompleteEntry autoCompleteEntry;
                    // When there is no name, the entry matches on the address only. When there is
                    // a name, it matches on the name as well.
                    if (string.IsNullOrEmpty(emailAddressName))
                        autoCompleteEntry = new AutoCompleteEntry(cacheItem.Timestamp, cacheItem.Address, cacheItem.Address);
                    else
                        autoCompleteEntry = new AutoCompleteEntry(cacheItem.Timestamp, cacheItem.Address, cacheItem.Address, cacheItem.Name);

                    _dictionaryEmailAddresses[autoCompleteEntry.DisplayName] = autoCompleteEntry;
                    Collection.Add(autoCompleteEntry);

                    _log.Insert(new LogEntry<EmailAddressCacheItem>(emailAddressString, LogType.Insert, cacheItem));
                }
            }
        }
        #endregion


        #region IEmailAddressCache members


        public void SetContactProvider(EntityRepository contactProvider)
        {
            _contactProvider = contactProvider;
        }

        /// <summary>
        /// Load EmailAddressCaches.
        /// </summary>
        public void Load()
        {
            // Each call to Load replaces the logs, the dictionary and the collection, so anything
            // held in memory from earlier is dropped.
            _logExternal = new LogList<string>(Global.ExternalEmailAddressesPath);
            _log = new LogList<EmailAddressCacheItem>(Global.MRUEmailAddressesPath);
            Collection = new AutoCompleteEntryCollection();
            _dictionaryEmailAddresses = new Dictionary<string, AutoCompleteEntry>();

            AutoCompleteEntry autoCompleteEntry;
            var dictionaryExternalEmails = new Dictionary<string, string>();
            // Read from MRU
            if (File.Exists(Global.MRUEmailAddressesPath))
            {
                // The MRU log is read first, so its entries take the keys in the dictionary.
                // Entries read later from the external log and the contacts only add to them or
                // adjust them.
                var entries = _log.LoadList(true);

                // Are there surviving log entries?
                foreach (var entry in entries)
                {
                    // Name set?
                    if (string.IsNullOrEmpty(entry.Name))
                        autoCompleteEntry = new AutoCompleteEntry(entry.Timestamp, entry.Address, entry.Address);
                    else
                        autoCompleteEntry = new AutoCompleteEntry(entry.Timestamp, entry.Address, entry.Address, entry.Name);

                    // Entries with a blank display name are dropped, so an empty address never
                    // becomes a key.
                    if (!string.IsNullOrWhiteSpace(autoCompleteEntry.DisplayName))
                    {
                        _dictionaryEmailAddresses[autoCompleteEntry.DisplayName] = autoCompleteEntry;
                        Collection.Add(autoCompleteEntry);
                    }
                }
            }

            // Read from ExternalAddress
            if (File.Exists(Global.ExternalEmailAddressesPath))
            {
                var entries = _logExternal.LoadList(true);

                // Are there surviving log entries?
                foreach (var address in entries)
                {
                    // An external address is added to the collection and the dictionary, so the
                    // later lookups and Insert find it.
                    if (!_dictionaryEmailAddresses.ContainsKey(address))
                    {
                        autoCompleteEntry = new AutoCompleteEntry(DateTime.MinValue, address, address);
                        _dictionaryEmailAddresses[address] = autoCompleteEntry;
                        Collection.Add(autoCompleteEntry);
                    }

                    // This records every external address, including ones already in the MRU, so
                    // that the contact pass can find them.
                    dictionaryExternalEmails[address] = address;
                }
            }

            // SetContactProvider must be called before Load; otherwise this line throws.
            var contacts = _contactProvider.GetContacts().GetAllItems();
            foreach (ContactItem contactItem in contacts)
            {
                if (contactItem.EmailAddress == null) continue;

                // When an address is both in the MRU and in the contacts, its entry in the
                // external log is marked deleted, so that it lives only in the contacts from then
                // on.
                if (_dictionaryEmailAddresses.ContainsKey(contactItem.EmailAddress))
                {
                    // Item exists in MRU, as is / external 
                    if (dictionaryExternalEmails.ContainsKey(contactItem.EmailAddress))
                        _logExternal.Insert(new LogEntry<string>(contactItem.EmailAddress, LogType.Delete, contactItem.EmailAddress));

                    // Update if needed
                    if (!string.IsNullOrEmpty(contactItem.Name))
                    {
                        autoCompleteEntry = _dictionaryEmailAddresses[contactItem.EmailAddress];
                        // The contact name replaces the match strings taken from the MRU entry,
                        // which keeps [1] as the name.
                        autoCompleteEntry.MatchStrings = new[] { contactItem.EmailAddress, contactItem.Name };
                    }
                }
                else
                {
                    // Item (previously) missing: create new; it matches on the address, and on the
                    // name (kept at [1]) when there is one
                    if (!string.IsNullOrEmpty(contactItem.Name))
                        autoCompleteEntry = new AutoCompleteEntry(DateTime.MinValue, contactItem.EmailAddress, contactItem.EmailAddress, contactItem.Name);
                    else
                        autoCompleteEntry = new AutoCompleteEntry(DateTime.MinValue, contactItem.EmailAddress, contactItem.EmailAddress);

                    _dictionaryEmailAddresses[autoCompleteEntry.DisplayName] = autoCompleteEntry;
                    Collection.Add(autoCompleteEntry);
                }
            }
        }
        #endregion


        /// <summary>
        /// Insert EmailAddress into list of recently used EmailAddresses. Insert the full EmailAddress, the name and the user will select the full
        /// EmailAddress (may contain both name and email) later
        /// </summary>
        /// <param name="emailAddress">EmailAddress to log</param>
        /// <param name="name">Name belonging to address (may be null)</param>
        public void Insert(string emailAddress, string name)
        {
            InsertHelper(new List<EmailAddressItem> { new EmailAddressItem(name, emailAddress) });
        }

        /// <summary>
        /// Log a set of addresses
        /// </summary>
        /// <param name="memEmailAddresses"></param>
        public void Insert(string memEmailAddresses)
        {
            // Pulls every address out of free text. Each one is logged without a name, so a known
            // entry keeps its stored name.
            var emailAddresses = RegEx.findEmailAddresses(memEmailAddresses);
            var cacheItemsList = new List<EmailAddressItem>();
            foreach (var item in emailAddresses)
            {
                cacheItemsList.Add(new EmailAddressItem(null, item));
            }
            InsertHelper(cacheItemsList);
        }
        #region Private data

        /// <summary>
        /// Singleton
        /// </summary>
        private static EmailAddressCacheService _instance;

        /// <summary>
        /// Contact provider
        /// </summary>
        private EntityRepository _contactProvider;

        /// <summary>
        /// Combined list of addresses
        /// </summary>
        private Dictionary<string, AutoCompleteEntry> _dictionaryEmailAddresses;

        /// <summary>
        /// Log that keeps track of the most recently used EmailAddresses, in most recently order.
        /// </summary>
        private LogList<EmailAddressCacheItem> _log;

        /// <summary>
        /// Log that keeps track of all EmailAdds recently inserted
        /// </summary>
        private LogList<string> _logExternal;

        /// <summary>
        /// Collect of all EmailAddresses as AutoComplete EmailAddresses
        /// </summary>
        private AutoCompleteEntryCollection _collection;

        #endregion


        #region IEmailAddressCache Members


        public AutoCompleteEntryCollection Collection
        {
            get => _collection;

            private set => _collection = value;
        }
        #endregion
    }
}
