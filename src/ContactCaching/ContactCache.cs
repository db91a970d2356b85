/*
 * Holds in-memory autocomplete lists of contact first names, last names and the last names paired
 * with each first name. SetContactSource must be called before Load, which rebuilds every list
 * from the repository. After that, contact add and update events merge single contacts into the
 * same lists. Load and both handlers write under the shared SyncRoot lock through AddContacts.
 * Names are only ever added, never removed.
 */
namespace ContactCaching
{
    using System;
    using System.Collections.Generic;
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Access.Cache;
    using static PELDEBEX.Client.Access.Cache.Shared;
    using PELDEBEX.Utils.Common;
    using PELDEBEX.ServerCluster.Object;
    using PELDEBEX.Library.AutoCompleteTextbox;
    using EntityCache;

    internal class ContactCache : IContactCache
    {
        private EntityRepository contactSource;
        private AutoCompleteEntryCollection firstNameCollection;
        /// <summary>
        /// Mirrors firstNameCollection keyed by name, so the duplicate check is a dictionary lookup
        /// instead of a scan of the collection.
        /// </summary>
        private IDictionary<string, AutoCompleteEntry> firstNameEntries;
        private AutoCompleteEntryCollection lastNameCollection;
        private IDictionary<string, AutoCompleteEntry> lastNameEntries;
        /// <summary>
        /// For each first name, the distinct last names seen with it. Keys are exact strings, so
        /// "Ann" and "ann" get separate lists.
        /// </summary>
        private IDictionary<string, AutoCompleteEntryCollection> lastNamesByFirstName;
        private static readonly object SyncRoot = new object();
        private static ContactCache instance;

        #region Constructor

        /// <summary>
        /// The subscriptions are never removed, so the instance stays reachable from the events
        /// once created.
        /// </summary>
        private ContactCache()
        {
            EntityItemEvents.UpdateEntityItem += this.OnUpdateEntityItem;
            EntityItemEvents.AddEntityItem += new AddEntityItemEventHandler(OnAddEntityItem);
        }
        #endregion

        #region Event Handlers
        private void OnAddEntityItem(object sender, IEntityItem item, IEntityItem sourceItem)
        {
            // Only this handler checks for a null item. It loads the stored contact by type and id
            // rather than using the event's item, and that fetch runs before the lock is taken.
            if (item != null && item.EntityType == EntityType.Contact)
            {
                PELDEBEX.ServerCluster.Object.Entity entity = new PELDEBEX.ServerCluster.Object.Entity(item.EntityType, item.Id);
                ContactItem contact = (ContactItem) CommonDB.GetEntityItem(entity);
                using (TimedLock lockHandle = TimedLock.Lock(SyncRoot))
                {
                    AddContacts(new List<ContactItem>(new ContactItem[] {contact}));
                }
            }
        }

        private void OnUpdateEntityItem(object sender, IEntityItem item)
        {
            // Updates only add names: after a rename, the old first or last name stays in every
            // list.
            if (item.EntityType == EntityType.Contact) 
            {
                ContactItem contact = (ContactItem) item;
                using (TimedLock lockHandle = TimedLock.Lock(SyncRoot))
                {
                    AddContacts(new List<ContactItem>(new ContactItem[] {contact}));
                }
            }
        }
        #endregion

        public static ContactCache GetInstance()
        {
            // The first call constructs the instance and subscribes it to the events. Later calls
            // return that same object.
            return instance = instance ?? new ContactCache();
        }

        #region IContactCache Members
        /// <summary>
        /// Returns the live collection that later AddContacts calls keep growing, so holders see
        /// new names.
        /// </summary>
        public AutoCompleteEntryCollection FirstNameCollection
        {
            get
            {
                return firstNameCollection;
            }
        }

        public AutoCompleteEntryCollection LastNameCollection
        {
            get
            {
                return lastNameCollection;
            }
        }

        /// <summary>
        /// When the first name is unknown, the new empty collection is not stored, so names added
        /// later never appear in it.
        /// </summary>
        public AutoCompleteEntryCollection GetLastNameCollection(string firstName)
        {
            if (lastNamesByFirstName.ContainsKey(firstName))
            {
                return lastNamesByFirstName[firstName];
            }
            else
            {
                return new AutoCompleteEntryCollection();
            }
        }

        /// <summary>
        /// Callers must hold SyncRoot. Example: (Ann, Lee), (Ann, Lee), (Ann, Kim), ("", Roe)
        /// yields first names [Ann], last names [Lee, Kim, Roe] and Ann → [Lee, Kim]. Roe appears
        /// only globally because it has no first name.
        /// </summary>
        private void AddContacts(IEnumerable<ContactItem> contacts)
        {
            foreach (ContactItem contact in contacts)
            {
                if (!string.IsNullOrEmpty(contact.FirstName))
                {
                    if (!firstNameEntries.ContainsKey(contact.FirstName))
                    {
                        AutoCompleteEntry firstNameEntry = new AutoCompleteEntry(DateTime.MinValue, contact.FirstName, new string[] { contact.FirstName });
                        firstNameEntries[contact.FirstName] = firstNameEntry;
                        firstNameCollection.Add(firstNameEntry);
                    }
                    if (!string.IsNullOrEmpty(contact.LastName))
                    {
                        if (!lastNamesByFirstName.ContainsKey(contact.FirstName))
                        {
                            lastNamesByFirstName[contact.FirstName] = new AutoCompleteEntryCollection();
                        }
                        // Each contact scans that first name's list, comparing by DisplayName, so
                        // the cost grows with the number of last names per first name.
                        bool found = false;

                        foreach (AutoCompleteEntry existing in lastNamesByFirstName[contact.FirstName])
                        {
                            if (existing.DisplayName == contact.LastName)
                            {
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            AutoCompleteEntry pairedEntry = new AutoCompleteEntry(DateTime.MinValue, contact.LastName, new string[] { contact.LastName });
                            lastNamesByFirstName[contact.FirstName].Add(pairedEntry);
                        }
                    }
                }
                // Checked separately from the first-name branch, so contacts without a first name
                // still add their last name.
                if (!string.IsNullOrEmpty(contact.LastName) && !lastNameEntries.ContainsKey(contact.LastName))
                {
                    AutoCompleteEntry lastNameEntry = new AutoCompleteEntry(DateTime.MinValue, contact.LastName, new string[] { contact.LastName });
                    lastNameEntries[contact.LastName] = lastNameEntry;
                    lastNameCollection.Add(lastNameEntry);
                }
            }
        }
        #endregion

        #region ICache Members

        /// <summary>
        /// Only stores the reference. Nothing is read until Load.
        /// </summary>
        public void SetContactSource(EntityRepository source)
        {
            contactSource = source;
        }

        /// <summary>
        /// The fields are replaced under the lock, so a handler running at that moment writes into
        /// the old or the new collections, never a mix. Until Load runs, they are null and every
        /// handler or GetLastNameCollection call throws.
        /// </summary>
        public void Load()
        {
            // The repository is read before the lock is taken, so handlers are not blocked during
            // the fetch, only during the rebuild.
            IList<ContactItem> contacts = contactSource.GetContacts().GetAllItems();
            using (TimedLock lockHandle = TimedLock.Lock(SyncRoot))
            {
                firstNameCollection = new AutoCompleteEntryCollection();
                firstNameEntries = new Dictionary<string, AutoCompleteEntry>();
                lastNameCollection = new AutoCompleteEntryCollection();
                lastNameEntries = new Dictionary<string, AutoCompleteEntry>();
                lastNamesByFirstName = new Dictionary<string, AutoCompleteEntryCollection>();
                AddContacts(contacts);
            }
        }
        #endregion
    }
}
