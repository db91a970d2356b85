/*
 * Keeps an in-memory list of autocomplete entries for e-mail addresses. Load builds it from two
 * persisted logs (recently used addresses with names and timestamps, and addresses seen outside
 * the contacts) and from the contacts of the assigned contact source. A dictionary keyed by
 * address mirrors the entry collection so that repeats are found before anything is added. The
 * Insert methods record addresses as they are used. SetContactSource and then Load must run before
 * Insert or Collection, because only Load creates the logs, dictionary and collection.
 */
using System.Collections.Generic;
using System.IO;

using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Business.Cache;

using PELDEBEX.Library.LogList;
using PELDEBEX.Library.AutoCompleteTextbox;
using PELDEBEX.Library.CommonLibrary;

namespace EmailAddressCaching
{
    internal class EmailAddressCache : IEmailAddressCache
    {
        private ContactSource contactSource;

        private AutoCompleteEntryCollection cache;
        /// <summary>
        /// Keyed by each entry's DisplayName, which every constructor call here sets to the
        /// address, so lookups by address find the entry held in cache.
        /// </summary>
        private IDictionary<string, AutoCompleteEntry> hashTable;

        /// <summary>
        /// Log of addresses first seen through Insert; Load writes a Remove for any of them that a
        /// contact also holds.
        /// </summary>
        private LogList<string> externalCache;
        /// <summary>
        /// Log of every use of an address, with its name and UTC timestamp; Load replays it to
        /// rebuild the most recently used entries.
        /// </summary>
        private LogList<EmailAddressCacheItem> mruCache;

        private static EmailAddressCache instance;
        private EmailAddressCache()
        {
        }
        /// <summary>
        /// Creates the single instance on first call and returns it afterwards; its fields stay
        /// null until Load runs.
        /// </summary>
        public static EmailAddressCache GetInstance()
        {
            if (instance == null)
            {
                instance = new EmailAddressCache();
            }

            return instance;
        }

        public AutoCompleteEntryCollection Collection
        {
            get
            {
                return this.cache;
            }
        }

        public void Insert(string name, string address)
        {
            EmailAddressItem item = new EmailAddressItem(address, name);

            List<EmailAddressItem> list = new List<EmailAddressItem>();
            list.Add(item);

            this.Insert(list);
        }
        /// <summary>
        /// Splits the text into every address the regex helper finds, so "a@x, b@y" records two
        /// items without names, and text with no address records nothing.
        /// </summary>
        public void Insert(string address)
        {
            string[] addresses =
                RegEx.findEmailAddresses(address);

            List<EmailAddressItem> list =
                new List<EmailAddressItem>();

            foreach(string addr in addresses)
            {
                list.Add(new EmailAddressItem(null, addr));
            }

            this.Insert(list);
        }
        private void Insert(IEnumerable<EmailAddressItem> emailAddressItems)
        {
            foreach (EmailAddressItem item in emailAddressItems)
            {
                string address = item.Address;
                string name = item.Name;

                // Known address: the entry keeps its match strings and only gets a new timestamp.
                if (this.hashTable.ContainsKey(item.Address))
                {
                    AutoCompleteEntry entry =
                        this.hashTable[address];

                    // Keeps the stored name when none is given: MatchStrings[1] is the name only
                    // for entries built with both address and name, e.g. {a@x, Ann} gives Ann.
                    if (string.IsNullOrEmpty(name)
                        && entry.MatchStrings.Length > 1)
                    {
                        name = entry.MatchStrings[1];
                    }

                    EmailAddressCacheItem newItem =
                        new EmailAddressCacheItem(System.DateTime.UtcNow, name,
                            address);

                    // Writes a Remove and then an Add under the same address key, so the log
                    // records the item again with the new timestamp and name.
                    this.mruCache.Insert(new LogEntry<EmailAddressCacheItem>(
                        address, LogType.Remove, newItem));

                    this.mruCache.Insert(new LogEntry<EmailAddressCacheItem>(
                        address, LogType.Add, newItem));

                    entry.Timestamp = newItem.Timestamp;
                }
                else
                {
                    EmailAddressCacheItem newItem =
                        new EmailAddressCacheItem(System.DateTime.UtcNow, name,
                            address);

                    LogEntry<string> externalLogEntry =
                        new LogEntry<string>(address, LogType.Add, address);
                    // A new address also goes into the external log, which Load later prunes
                    // against the contacts.
                    this.externalCache.Insert(externalLogEntry);

                    AutoCompleteEntry entry;
                    // Without a name the entry matches on its address alone; with a name it
                    // matches both, and that second string is what the known-address branch reads
                    // back.
                    if (string.IsNullOrEmpty(newItem.Name))
                    {
                        entry =
                            new AutoCompleteEntry(newItem.Timestamp,
                            newItem.Address, newItem.Address);
                    }
                    else
                    {
                        entry =
                            new AutoCompleteEntry(newItem.Timestamp,
                            newItem.Address,
                            new string[] { newItem.Address, newItem.Name });
                    }
                    this.hashTable[entry.DisplayName] = entry;
                    this.cache.Add(entry);

                    LogEntry<EmailAddressCacheItem> mruLogEntry =
                        new LogEntry<EmailAddressCacheItem>(
                            address,
                            PELDEBEX.Library.LogList.LogType.Add,
                            newItem);

                    this.mruCache.Insert(mruLogEntry);
                }
            }
        }

        public void SetContactSource(ContactSource source)
        {
            this.contactSource = source;
        }

        /// <summary>
        /// Order matters: recently used items come first with their real timestamps, external
        /// addresses fill gaps with DateTime.MinValue, and contacts last add names and any
        /// remaining addresses.
        /// </summary>
        public void Load()
        {
            this.externalCache =
                new LogList<string>(PELDEBEX.Client.Global.Global.ExternalEmailAddressesPath);

            this.mruCache =
                new LogList<EmailAddressCacheItem>(PELDEBEX.Client.Global.Global.MRUEmailAddressesPath);

            this.cache =
                new AutoCompleteEntryCollection();
            this.hashTable =
                new Dictionary<string, AutoCompleteEntry>();

            AutoCompleteEntry entry;
            Dictionary<string, string> externalCheck = new Dictionary<string, string>();

            // A missing log file skips its step and leaves no entries from that source.
            if (File.Exists(PELDEBEX.Client.Global.Global.MRUEmailAddressesPath))
            {
                IList<EmailAddressCacheItem> mruItems =
                    this.mruCache.LoadList(true);

                foreach (EmailAddressCacheItem item in mruItems)
                {
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        entry =
                            new AutoCompleteEntry(item.Timestamp,
                            item.Address, item.Address);
                    }
                    else
                    {
                        entry =
                            new AutoCompleteEntry(item.Timestamp,
                            item.Address,
                            new string[] { item.Address, item.Name });
                    }
                    this.hashTable[entry.DisplayName] = entry;
                    this.cache.Add(entry);
                }
            }

            if (File.Exists(PELDEBEX.Client.Global.Global.ExternalEmailAddressesPath))
            {
                IList<string> externalItems = this.externalCache.LoadList(true);

                // Every external address is noted in externalCheck, including ones already loaded
                // from the recently used log, so the contact pass can tell which ones to remove
                // from the external log.
                foreach (string item in externalItems)
                {
                    if (!this.hashTable.ContainsKey(item))
                    {
                        entry = new AutoCompleteEntry(
                            System.DateTime.MinValue, item, item);
                        // External-only entries go into hashTable as well, so a contact with the
                        // same address or a later insert finds them.
                        this.hashTable[item] = entry;
                        this.cache.Add(entry);
                    }
                    externalCheck[item] = item;
                }
            }

            // Needs SetContactSource first; contactSource is otherwise null here.
            IList<ContactItem> contactItems = this.contactSource.GetCache().GetAllItems();
            foreach (ContactItem item in contactItems)
            {
                // Contacts without an address add nothing to the cache.
                if (item.EmailAddress == null)
                {
                    continue;
                }

                if (this.hashTable.ContainsKey(item.EmailAddress))
                {
                    // The address is now covered by a contact, so a Remove is logged and it is not
                    // loaded as external next time.
                    if (externalCheck.ContainsKey(item.EmailAddress))
                    {
                        this.externalCache.Insert(new LogEntry<string>(item.EmailAddress,
                            PELDEBEX.Library.LogList.LogType.Remove, item.EmailAddress));
                    }

                    // A contact's name replaces the match strings, overriding a name loaded from
                    // the recently used log, while the entry's timestamp is kept.
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        entry = hashTable[item.EmailAddress];
                        entry.MatchStrings =
                            new string[] { item.EmailAddress, item.Name };
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        // Contact-only entries get DateTime.MinValue as their timestamp.
                        entry = new AutoCompleteEntry(System.DateTime.MinValue,
                            item.EmailAddress, item.EmailAddress, item.Name);
                    }
                    else
                    {
                        entry = new AutoCompleteEntry(System.DateTime.MinValue,
                            item.EmailAddress, item.EmailAddress);
                    }

                    this.hashTable[entry.DisplayName] = entry;
                    this.cache.Add(entry);
                }
            }
        }
    }
}
