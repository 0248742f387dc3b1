using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;

namespace SwatMobile.Droid.Repos
{
	public enum SyncSessionState {
		Unknown = -1,
		NoSession = 0,
		NoSync = 1,
		SyncInProgress = 2,
		SyncOK = 3,
		SyncError = 4,
		/// <summary>
		/// A distinct value separate from the other sync states, set only when the server refuses
		/// the key.
		/// </summary>
		SyncUnauthorized = 666,
    }

	public static class SyncSession
	{
		public static event Action<int /*currentItem*/, int /*totalItems*/> SyncProgress;
		public static event Action SyncStateChanged;
		private const int MAX_INTER_DAYS = 15; // Supprimer les RDVs anciens de plus de 15 jours

		private static readonly SemaphoreSlim sync_lock = new SemaphoreSlim(1,1);
		private static SyncSessionDatas _session;

		public static string SyncError { get; set; } = null;
		public static SyncSessionState State { get; private set; } = SyncSessionState.Unknown;
		public static SyncSessionDatas Session {
			get
			{
				// Reading Session tries to restore from the saved file, so it can still return
				// null when no valid file exists.
				if (_session == null) Associate();
				return _session;
			}
		}

		private static void SetSyncState(SyncSessionState st)
		{
			State = st;
			SyncStateChanged?.Invoke();
		}

		/// <summary>
		/// Get path to session file
		/// </summary>
		private static string GetSessionSavePath() {
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			return Path.Combine(folder, "swat-mobile.session");
		}

		/// <summary>
		/// Save session to file
		/// </summary>
		private static void SaveSession() {
			File.WriteAllText(GetSessionSavePath(), JsonConvert.SerializeObject(Session));
		}

		/// <summary>
		/// Detruire la session sauvegardée et revenir a RegisterActivity
		/// </summary>
		public static void Destroy()
		{
			_session = null;

			string session_file = GetSessionSavePath();
			if (File.Exists(session_file))
				File.Delete(session_file);

			// Listeners are notified that the device must register again.
			SyncSession.SetSyncState(SyncSessionState.NoSession);
		}

		/// <summary>
		/// Register serial to API then save session
		/// </summary>
		public static async Task Register(string serial, string username, string password, string serviceUrl)
		{
			Connector con = new Connector(serviceUrl, null);
			var res = await con.Register(new Connector.RegistrationRequest() {
				user = username,
				password = password,
				device_serial = serial,
			});

			// On failure this returns before any session is created or saved.
			res.EnsureResponseSuccess();

			_session = new SyncSessionDatas() {
				ServiceUrl = serviceUrl,
				FullName = res.user_fullname,
				Key = res.key,
				SignatureEncoded = res.user_signature,
				UserId = res.user_id,
			};

			// The state changes before the file is written, so listeners can see NoSync even if
			// saving then fails.
			SetSyncState(SyncSessionState.NoSync);
			SaveSession();
		}

		/// <summary>
		/// Restore session
		/// </summary>
		public static bool Associate()
		{
			if (_session != null) return true;

			string session_file = GetSessionSavePath();
			if (File.Exists(session_file)) {
				_session = JsonConvert.DeserializeObject<SyncSessionDatas>(File.ReadAllText(session_file));
				// A file that lacks a URL or key is not kept loaded. The caller gets false and the
				// state stays unchanged.
				if (Session.ServiceUrl == null || Session.Key == null) { _session = null; return false; }

				SetSyncState(SyncSessionState.NoSync);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Bidirectional sync with remote server
		/// </summary>
		public static async Task Sync(bool enqueue = true)
		{
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				SetSyncState(SyncSessionState.NoSync);
				return;
			}

			await Task.Run(async () =>
			{ 
				// Si la synchro ne doit pas etre mise en attente
				// et qu'il y a deja une synchro en cours, on se barre
				if (!enqueue && State == SyncSessionState.SyncInProgress) return;

				// Only one sync runs at a time. Queued callers wait here, and the lock is released
				// in finally even on failure.
				await sync_lock.WaitAsync();

				try
				{
					SetSyncState(SyncSessionState.SyncInProgress);
					await _Sync();
					SetSyncState(SyncSessionState.SyncOK);
				}
				catch (UnauthorizedAccessException)
				{
					// App non autorisée a se connecter
					// Pour l'instant aucune gestion specifique
					SyncError = "La tablette n'est pas autorisée";
					SyncSession.SetSyncState(SyncSessionState.SyncUnauthorized);
				}
				catch (Exception ex)
				{
					// Autre sous forme de message
					SyncError = ex.Message;
					SyncSession.SetSyncState(SyncSessionState.SyncError);
				}
				finally
				{
					sync_lock.Release();
				}
			});
		}

		/// <summary>
		/// Delete too old intermediate records
		/// </summary>
		public static async Task cleanOldInters() 
		{
			DateTime minAgeToKeep = DateTime.Now.AddDays(-MAX_INTER_DAYS);
			
			// Si on a déjà fait une synchro, on ne peut pas supprimer les RDV plus vieux que la dernière synchro,
			// il aurait fallu le preciser pour que purgé aussi sur serveur. On ne garde pas les RDVs bordelés ensuite
			DateTime lastSyncTime = (Session.SyncTimestamp == null ? DateTime.MaxValue : new DateTime(Session.SyncTimestamp.Value));
			// The purge cutoff is the earlier of 15 days ago and the last sync time. Example: with
			// the last sync 3 days ago the cutoff stays 15 days ago, and with no sync yet,
			// MaxValue makes the 15-day cutoff win.
			minAgeToKeep = (minAgeToKeep < lastSyncTime ? minAgeToKeep : lastSyncTime);

			// Visits changed since the last sync are dirty and kept until they are uploaded.
			await DatasRepo.InterDeleteOlderThan(minAgeToKeep, Session.SyncTimestamp ?? long.MaxValue);
		}

		/// <summary>
		/// Launch a synchronisation with server 
		/// </summary>
		private static async Task _Sync()
		{
			if (Session == null)
				throw new InvalidOperationException("No active session");

			await cleanOldInters();

			// The timestamp is captured before the request, so records edited while the sync runs
			// count as dirty on the next one.
			DateTime syncTime = DateTime.Now;
			long sync_ts = syncTime.Ticks;
			// On the first sync (no timestamp) nothing is uploaded. Afterwards only records marked
			// dirty since the last sync are sent.
			Inter[] my_inters_updated = (Session.SyncTimestamp != null ? await DatasRepo.InterGetDirty(Session.SyncTimestamp) : new Inter[] { });

			Connector con = new Connector(Session.ServiceUrl, Session.Key);
			Connector.SyncResponse res = await con.Sync(new Connector.SyncRequest() {
				MinTimestamp = Session.SyncTimestamp,
				Updated = my_inters_updated,
				ProductsHash = Session.ProductsHash
			});

			// A 401 or 403 becomes UnauthorizedAccessException so that Sync reports
			// SyncUnauthorized rather than a generic SyncError.
			if (res.statusCode == 401 || res.statusCode == 403) {
				throw new UnauthorizedAccessException();
			}

			res.EnsureResponseSuccess();

			// Products are added to the total only when they are present, so the progress total
			// can grow after the first report.
			int totalItems = res.Accounts.Length + res.Contacts.Length + res.Inters.Length;
			int currentItem = 1;

			
			using SQLiteConnection db = new SQLiteConnection (
				DatasRepo.DbFilePath, 
				true
				);

			// Importer les produits
			if (res.Products != null) {
				totalItems += res.Products.Length;
				// The catalogue is replaced wholesale: existing rows are cleared before the
				// received list is inserted.
				db.DeleteAll<MaterielRef>();
				db.InsertAll(res.Products, true);
				currentItem += res.Products.Length;
				SyncProgress?.Invoke(currentItem, totalItems);
			}

			// The stored hash changes only when the server returns one, and it is sent back on the
			// next request as ProductsHash.
			if (res.ProductsHash != null)
				Session.ProductsHash = res.ProductsHash;
			
			// Import des datas
			int my_inters_count = db.Table<Inter> ().Count ();
			foreach (Inter inter_updated in res.Inters) {
				SyncProgress?.Invoke(++currentItem, totalItems);
				await Task.Run(() => {
					Inter existing_inter = 
						(my_inters_count <= 0) ? null : 
						db.Table<Inter> ().FirstOrDefault (i => i.UID == inter_updated.UID);

					// A record unknown locally but flagged Deleted is skipped, so deletions never
					// create rows.
					if (existing_inter == null) {
						// On ne cree PAS un RDV qui vient d'etre supprimé.
						if (!inter_updated.Deleted.HasValue) {
							inter_updated.TodoTasksToTasks();
							db.Insert (inter_updated);
						}
						
					}
					else {

						// Si le RDV a ete saisi ou sauvegarde sur la tablette, on ne l'ecrase pas,
						// il sera envoyé prochainement
						if (existing_inter.SignatureEncoded != null)
							return;

						// A record with a local signature has already returned above, so a server
						// deletion never removes it.
						if (inter_updated.Deleted.HasValue) {
							
							// On delete le RDV qui vient juste d'etre supprimé coté serveur
							db.Delete (existing_inter);

						} else {

							// La c'est une update classique

							// Ne pas modifier le customer ID, marche pas, faut delete puis insert
							existing_inter.CustomerCrmId = inter_updated.CustomerCrmId;

							// Les infos client/contact suivent tjs leur stats a jour
							existing_inter.ContactPhone = inter_updated.ContactPhone;
							existing_inter.Address = inter_updated.Address;
							existing_inter.Client = inter_updated.Client;
							existing_inter.Contact = inter_updated.Contact;

							// Si le RDV uploadé est plus récent que celui sur la tablette
							// on update les autres champs
							if (inter_updated.Timestamp > existing_inter.Timestamp) {

								existing_inter.ContactEmail = inter_updated.ContactEmail;
								existing_inter.StartTime = inter_updated.StartTime;
								existing_inter.Subject = inter_updated.Subject;

								if (existing_inter.TodoTasksIsTasks()) {
									existing_inter.TodoTasks = inter_updated.TodoTasks;
									existing_inter.TodoTasksToTasks();
								}

							}
							db.Update (existing_inter);
						}
					}
				});
			}

			// Synchro des comptes
			// Si la table des comptes est vide on insere direct.
			// La comparaison inter par inter prend trop de temps pour des containers d'environ 2000 comptes
			int my_accounts_count = db.Table<CustomerAccount>().Count();
			// An empty table takes a bulk insert in one transaction. Otherwise each account is
			// looked up by Id and updated or inserted.
			if (my_accounts_count == 0)
            {
				db.InsertAll(res.Accounts, true);
				currentItem += res.Accounts.Length;
			}
			else
            {
				foreach (CustomerAccount account_updated in res.Accounts)
				{
					SyncProgress?.Invoke(currentItem, totalItems);
					await Task.Run(() => {
						CustomerAccount existing = 
							(my_accounts_count <= 0) ? null : 
							db.Table<CustomerAccount>().FirstOrDefault(cust => cust.Id == account_updated.Id);

						// The incoming object is written as a whole, replacing the stored row with
						// the same key.
						if (existing != null)
							db.Update(account_updated);
						else
							db.Insert(account_updated);

					});
					++currentItem;
				}

			}

			// Synchro des contacts
			// Si la table des contacts est vide on insere direct.
			// La comparaison inter par inter prend trop de temps pour des containers d'environ 3000 contacts
			int my_contacts_count = db.Table<CustomerContact>().Count();
			if (my_contacts_count == 0)
			{
				db.InsertAll(res.Contacts, true);
				currentItem += res.Contacts.Length;
			}
			else
            {
				foreach (CustomerContact contact_updated in res.Contacts) {

					SyncProgress?.Invoke(currentItem, totalItems);
					await Task.Run(() => {
						CustomerContact existing = 
							(my_contacts_count <= 0) ? null : 
							db.Table<CustomerContact>().FirstOrDefault(ct => ct.Id == contact_updated.Id);

						if (existing != null)
							db.Update(contact_updated);
						else
							db.Insert(contact_updated);
					});
					++currentItem;
				}
			}

			// The connection is closed before the session is saved, and only after every table has
			// been written. If anything throws earlier, the connection is disposed on the way out,
			// SyncTimestamp stays unchanged and the next sync resends from the same point.
			db.Close();

			// Mise a jour de la session
			Session.SyncTimestamp = sync_ts;
			SaveSession();

			// Mise a jour des interfaces
			if (res.Inters.Length > 0)
				DatasRepo.RaiseIntersUpdated();
		}
	}

	public class SyncSessionDatas
	{
		public string ServiceUrl { get; set; }
		public string UserId { get; set; }
		public string FullName { get; set; }
		public string SignatureEncoded { get; set; }
		public string Key { get; set; }
		public long? SyncTimestamp { get; set; }
		public string ProductsHash { get; set; }
	}
}
