/*
 * Builds one shared entity repository and wires it into each data service singleton in the static
 * constructor, so those services work against the same cached entities. Init empties that
 * repository, stores the owner and contact ids on it, then loads eight services one after another,
 * posting a progress message before each load. Reload runs Init again with the ids already stored.
 * The properties hand out the singletons through their interfaces.
 */
using System;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Language;
using CategoryCaching;

namespace PELDEBEX.Client.Access.Cache
{
	public class Shared
	{
		#region Declarations
		private static readonly CategoryCacheDB CategoryDBPrivate;

		private static readonly CompanyCaching.CompanyCache CompanyDBPrivate;

		private static readonly App.Contacts.ContactRepository ContactDBPrivate;

		private static readonly PELDEBEX.Client.Access.Cache.PermissionDB PermissionDBPrivate;

		private static readonly ProjectManagement.ProjectService ProjectDBPrivate;

		private static readonly UserDirectory.UserDirectoryService UserDBPrivate;

		private static readonly EntityRelationAccess.EntityRelationRepository EntityRelationDBPrivate;

		private static readonly EmailAddresses.EmailAddressService EmailAddressDBPrivate;

		private static readonly App.Business.CommonDataAccess CommonDBPrivate;

		private static readonly DocumentCategories.DocumentCategoryService DocumentCategoryDBPrivate;

		private static readonly global::EmailAddressCache.EmailAddressCacheService EmailAddressCachePrivate;

		private static readonly ContactCaching.ContactCache ContactCachePrivate;

		/// <summary>
		/// The single repository shared by the services; each Set call in the static constructor
		/// passes this same instance.
		/// </summary>
		private static readonly EntityCache.EntityRepository shared;
		#endregion

		#region Constructors
		static Shared()
		{
			// Created first because every following Set call receives it; the static constructor
			// runs once, before Shared is first used.
			shared = new EntityCache.EntityRepository();

			CategoryDBPrivate = CategoryCacheDB.Instance();
			CategoryDBPrivate.SetRepository(shared);

			CompanyDBPrivate = CompanyCaching.CompanyCache.GetInstance();
			CompanyDBPrivate.SetCache(shared);

			ContactDBPrivate = App.Contacts.ContactRepository.GetInstance();
			ContactDBPrivate.SetEntityCache(shared);

			ProjectDBPrivate = ProjectManagement.ProjectService.GetInstance();
			ProjectDBPrivate.SetCache(shared);

			UserDBPrivate = UserDirectory.UserDirectoryService.GetInstance();
			UserDBPrivate.SetUserCache(shared);

			// Unlike most services here, the permission service is given no repository and is not
			// loaded by Init.
			PermissionDBPrivate = PELDEBEX.Client.Access.Cache.PermissionDB.InstanceOf();

			EntityRelationDBPrivate = EntityRelationAccess.EntityRelationRepository.GetInstance();
			EntityRelationDBPrivate.SetRelationCache(shared);

			EmailAddressDBPrivate = EmailAddresses.EmailAddressService.GetInstance();
			// Wired to the repository as its contact provider, but Init does not call Load on this
			// service.
			EmailAddressDBPrivate.SetContactProvider(shared);

			CommonDBPrivate = App.Business.CommonDataAccess.GetInstance();
			CommonDBPrivate.SetRepository(shared);

			// Gets no repository and is not loaded by Init.
			DocumentCategoryDBPrivate = DocumentCategories.DocumentCategoryService.GetInstance();

			EmailAddressCachePrivate = global::EmailAddressCache.EmailAddressCacheService.GetInstance();
			EmailAddressCachePrivate.SetContactProvider(shared);

			ContactCachePrivate = ContactCaching.ContactCache.GetInstance();
			ContactCachePrivate.SetContactSource(shared);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Init the static variables in the classes.
		/// </summary>
		public static void Init(Guid id, Guid contactId)
		{
      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, "Initialize Shared Cache...");
      // Clearing first means a Reload loads into an empty repository rather than on top of the
      // previous run's entries.
      shared.ClearCache();

			// The ids are stored before any Load call, so they are already on the repository while
			// each service loads.
			shared.ownerId = id;
			shared.currentContactId = contactId;

      // Every progress message is reported under the category cache namespace as the module name;
      // only the text, looked up through LanguageService, changes per step.
      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingReferenceDB"));
			// Loads run in this fixed sequence: categories, companies, contacts, projects, users,
			// entity relations, the email address cache, then the contact cache.
			CategoryDBPrivate.Load();  
      
      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingCompanyDB")); 
			CompanyDBPrivate.Load();

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingContactDB")); 
			ContactDBPrivate.Load(); 

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingProjectDB"));
			ProjectDBPrivate.Load();

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingUserDB"));
      UserDBPrivate.Load();

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingEntityRelationDB"));
      EntityRelationDBPrivate.Load();

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingEmailAddressCache"));
      EmailAddressCachePrivate.Load();

      ModuleInfoCollection.OnModuleInitializing(typeof (CategoryCacheDB).Namespace, LanguageService.GetString("MsgLoadingContactCache"));
      // The contact cache loads last, after the contact, user and relation services.
      ContactCachePrivate.Load();
		}
    #endregion

    #region Methods public static
		/// <summary>
		/// Reload the static values.
		/// </summary>
		public static void Reload()
		{
			// Reuses the ids that the last Init stored on the repository, so the same owner and
			// contact are reloaded.
			Init(shared.ownerId, shared.currentContactId);
		}
		#endregion

		#region Methods public static
		public static string GetEntityName(PELDEBEX.ServerCluster.Object.Entity entity)
		{
			// Name lookup goes straight to the shared repository, so it reflects whatever the last
			// Init or Reload loaded.
			return shared.GetEntityName(entity); 
		}
		#endregion
    
		#region Properties
		/// <summary>
		/// Each property returns the instance fixed in the static constructor; Init and Reload
		/// reload these instances but never replace them.
		/// </summary>
		public static ICategoryDB CategoryDB
		{
			get 
			{
				return CategoryDBPrivate;
			}
		}

		public static ICompanyDB CompanyDB
		{
			get 
			{
				return CompanyDBPrivate;
			}
		}

		public static IContactDB ContactDB
		{
			get 
			{
				return ContactDBPrivate;
			}
		}

		public static IProjectDB ProjectDB
		{
			get 
			{
				return ProjectDBPrivate;
			}
		}

		public static IUserDB UserDB
		{
			get 
			{
				return UserDBPrivate;
			}
		}

		public static IPermissionDB PermissionDB
		{
			get 
			{
				return PermissionDBPrivate;
			}
		}

		public static IEntityRelationDB EntityRelationDB
		{
			get 
			{
				return EntityRelationDBPrivate;
			}
		}

		public static IEmailAddressDB EmailAddressDB
		{
			get 
			{
				return EmailAddressDBPrivate;
			}
		}

		public static ICommonDB CommonDB
		{
			get 
			{
				return CommonDBPrivate;
			}
		}

		public static IDocumentCategoryDB DocumentCategoryDB
		{
			get 
			{
				return DocumentCategoryDBPrivate;
			}
		}

		public static IEmailAddressCache EmailAddressCache
		{
			get 
			{
				return EmailAddressCachePrivate;
			}
		}

		public static IContactCache ContactCache
		{
			get 
			{
				return ContactCachePrivate;
			}
		}
    #endregion

		#region Delegates
		/// <summary>
		/// Signature for a callback that takes a status message string.
		/// </summary>
		public delegate void SetStatusMsgDelegate(string str);

		/// <summary>
		/// Signature for a parameterless callback that advances progress by one step.
		/// </summary>
		public delegate void StepProgressDelegate();
		#endregion
    }
}
