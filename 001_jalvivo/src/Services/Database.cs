/*
 * Keeps the app's local SQLite store behind one async connection opened with a password key, and
 * exposes per-model read and save calls over it. The constructor starts SetupDB, which retries
 * CreateDatabaseConnection up to five times to create the folder, open the file and create each
 * table; that task is kept in Setup. Every accessor goes through the shared _database field. Saves
 * mostly insert or replace by primary key, while terms, latest terms and contacts are cleared
 * first so each keeps a single row. Some methods turn failures into false, null or defaults; the
 * rest let them reach the caller.
 */
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class Database
    {
        /// <summary>
        /// Replaced on every connection attempt; all accessors use whichever connection was
        /// assigned last.
        /// </summary>
        private SQLiteAsyncConnection _database;
        private string _dbPath;
        private string _dbName;
        private string _dbPassword;

        public Database(string dbPath, string dbName, string dbPassword)
        {
            _dbPath = dbPath;
            _dbName = dbName;
            _dbPassword = dbPassword;

            // The constructor does not wait for setup to finish; callers that must not reach the
            // accessors before the connection exists await Setup.
            Setup = SetupDB();
        }

        /// <summary>
        /// SetupDB ends normally even after every attempt fails, showing an alert instead of
        /// throwing, so awaiting Setup does not prove the connection works.
        /// </summary>
        public Task Setup { get; }

        /// <summary>
        /// Makes up to five attempts: three back to back, then two more, each after a one-second
        /// blocking pause. Each attempt builds a new connection, so a later success replaces a
        /// failed one.
        /// </summary>
        public async Task SetupDB()
        {
            if (await CreateDatabaseConnection())
            {
                return;
            }
            
			if (await CreateDatabaseConnection())
			{
				return;
			}

			if (await CreateDatabaseConnection())
			{
				return;
			}

			System.Threading.Thread.Sleep(1000);
			if (await CreateDatabaseConnection())
            {
                return;
            }

            System.Threading.Thread.Sleep(1000);
            if (await CreateDatabaseConnection())
            {
                return;
            }

            App.ShowAlert("Unable to create local database.  Please contact support");
        }

        /// <summary>
        /// Each call opens a fresh connection. A failure after the connection is built still leaves
        /// that connection in _database.
        /// </summary>
        public async Task<bool> CreateDatabaseConnection()
        {
            try
            {
                // Creating a directory that already exists is a no-op, so retries can repeat it.
                Directory.CreateDirectory(_dbPath);

                var databasePath = Path.Combine(_dbPath, _dbName);
                // The password is passed as the connection key, and true makes sqlite-net store
                // DateTime values as ticks.
                var options = new SQLiteConnectionString(databasePath, true, key: _dbPassword);

                _database = new SQLiteAsyncConnection(options);

                // CreateTableAsync creates a missing table and adds missing columns to an existing
                // one, so repeated calls keep the existing rows.
                await _database.CreateTableAsync<User>();
                await _database.CreateTableAsync<Notification>();
                await _database.CreateTableAsync<Score>();
                await _database.CreateTableAsync<Mileage>();
                await _database.CreateTableAsync<Journey>();
                await _database.CreateTableAsync<Friend>();
                await _database.CreateTableAsync<FriendGroups>();
                await _database.CreateTableAsync<LastAPICheck>();
                await _database.CreateTableAsync<AppTerms>();
                await _database.CreateTableAsync<LatestTerms>();

                await _database.CreateTableAsync<ContactsResponse>();
                await _database.CreateTableAsync<JourneyParts>();
                await _database.CreateTableAsync<JourneyImage>();
                await _database.CreateTableAsync<DVLAInfo>();
                await _database.CreateTableAsync<ContentItem>();
                await _database.CreateTableAsync<Statistics>();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and turns into false, which makes SetupDB
                // try again.
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Drops and recreates the tables, blocking on each step with Wait. A failure arrives as an
        /// AggregateException, is reported and gives false, and any tables already dropped stay
        /// gone. ContactsResponse appears in neither list, so its rows survive.
        /// </summary>
        public async Task<bool> ClearAllTables()
        {
            try
            {
                _database.DropTableAsync<User>().Wait();
                _database.DropTableAsync<Notification>().Wait();
                _database.DropTableAsync<Score>().Wait();
                _database.DropTableAsync<Mileage>().Wait();
                _database.DropTableAsync<Journey>().Wait();
                _database.DropTableAsync<Friend>().Wait();
                _database.DropTableAsync<FriendGroups>().Wait();
                _database.DropTableAsync<LastAPICheck>().Wait();
                _database.DropTableAsync<AppTerms>().Wait();
                _database.DropTableAsync<LatestTerms>().Wait();
                _database.DropTableAsync<JourneyParts>().Wait();
                _database.DropTableAsync<JourneyImage>().Wait();
                _database.DropTableAsync<DVLAInfo>().Wait();
                _database.DropTableAsync<ContentItem>().Wait();
                _database.DropTableAsync<Statistics>().Wait();

                // Recreating straight after the drops leaves every listed table present and empty.
                _database.CreateTableAsync<User>().Wait();
                _database.CreateTableAsync<Notification>().Wait();
                _database.CreateTableAsync<Score>().Wait();
                _database.CreateTableAsync<Mileage>().Wait();
                _database.CreateTableAsync<Journey>().Wait();
                _database.CreateTableAsync<Friend>().Wait();
                _database.CreateTableAsync<FriendGroups>().Wait();
                _database.CreateTableAsync<LastAPICheck>().Wait();
                _database.CreateTableAsync<AppTerms>().Wait();
                _database.CreateTableAsync<LatestTerms>().Wait();
                _database.CreateTableAsync<JourneyParts>().Wait();
                _database.CreateTableAsync<JourneyImage>().Wait();
                _database.CreateTableAsync<DVLAInfo>().Wait();
                _database.CreateTableAsync<ContentItem>().Wait();
                _database.CreateTableAsync<Statistics>().Wait();
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// The catch only sees exceptions thrown while building the query, such as a null
        /// connection; failures inside the returned task reach whoever awaits it. With no rows, the
        /// task yields null.
        /// </summary>
        public Task<User> GetUser()
        {
            try
            {
                return _database.Table<User>().FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return Task.FromResult<User>(null);
            }
        }

        /// <summary>
        /// Saves the shared App.User rather than a parameter; InsertOrReplaceAsync overwrites any
        /// row with the same primary key.
        /// </summary>
        public Task<int> SaveUser()
        {
            return _database.InsertOrReplaceAsync(App.User);
        }

        public Task<List<Score>> GetScores()
        {
            return _database.Table<Score>().ToListAsync();
        }

        public Task<int> SaveScore(Score score)
        {
            return _database.InsertOrReplaceAsync(score);
        }

        public Task<List<Mileage>> GetMileages()
        {
            return _database.Table<Mileage>().ToListAsync();
        }

        public Task<int> SaveMileage(Mileage mileage)
        {
            return _database.InsertOrReplaceAsync(mileage);
        }

        public Task<List<Notification>> GetNotifications(string type)
        {
            return _database.Table<Notification>().Where(x => x.type == type).ToListAsync();
        }

        /// <summary>
        /// FirstAsync throws when no notification has this id, unlike the FirstOrDefaultAsync
        /// lookups elsewhere.
        /// </summary>
        public Task<Notification> GetNotificationsById(int id)
        {
            return _database.Table<Notification>().Where(n => n.Id == id).FirstAsync();
        }

        /// <summary>
        /// As in GetUser, only a synchronous throw becomes 0; a failed insert faults the returned
        /// task instead.
        /// </summary>
        public Task<int> SaveNotification(Notification notification)
        {
            try
            {
                return _database.InsertOrReplaceAsync(notification);
            }
            catch
            {
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Awaiting inside the try lets a failed delete turn into false.
        /// </summary>
        public async Task<bool> DeleteNotification(Notification notification)
        {
            try
            {
                await _database.DeleteAsync(notification);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Task<List<Journey>> GetJourneys()
        {
            return _database.Table<Journey>().ToListAsync();
        }

        public Task<List<Friend>> GetFriends()
        {
            return _database.Table<Friend>().ToListAsync();
        }

        public Task<int> SaveJourney(Journey journey)
        {
            return _database.InsertOrReplaceAsync(journey);
        }

        public Task<FriendGroups> GetFriendGroups()
        {
            return _database.Table<FriendGroups>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Both tables are emptied before the try, so a failure there reaches the caller, while a
        /// later failure returns false with only some friends written. Each friend's Group records
        /// the list it came from, and a null list throws in its foreach and gives false.
        /// </summary>
        public async Task<bool> SaveFriendGroups(FriendGroups friend)
        {
            await _database.ExecuteAsync("Delete from FriendGroups;");
            await _database.ExecuteAsync("Delete from Friend;");
            try
            {
                await _database.InsertOrReplaceAsync(friend);

                foreach (var item in friend.FriendList)
                {
                    item.Group = "friendlist";
                    await SaveFriend(item);
                }
                foreach (var item in friend.Accepted)
                {
                    item.Group = "accepted";
                    await SaveFriend(item);
                }
                foreach (var item in friend.Referred)
                {
                    item.Group = "referred";
                    await SaveFriend(item);
                }
                foreach (var item in friend.Completed)
                {
                    item.Group = "completed";
                    await SaveFriend(item);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only FriendGroups is emptied; Friend rows stay.
        /// </summary>
        public async Task<int> ClearFriends()
        {
            return await _database.ExecuteAsync("Delete from FriendGroups;");
        }

        public async Task<bool> SaveFriend(Friend friend)
        {
            try
            {
                await _database.InsertOrReplaceAsync(friend);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Holds one row per API name, such as "dvla"; gives null when that name was never saved.
        /// </summary>
        public Task<LastAPICheck> GetAPICheck(string api)
        {
            return _database.Table<LastAPICheck>().Where(s => s.Api == api).FirstOrDefaultAsync();
        }

        public Task<List<LastAPICheck>> GetAPIChecks()
        {
            return _database.Table<LastAPICheck>().ToListAsync();
        }

        public Task<int> SaveLastAPICheck(LastAPICheck check)
        {
            return _database.InsertOrReplaceAsync(check);
        }

        public Task<AppTerms> GetTerms()
        {
            return _database.Table<AppTerms>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Deleting all rows first keeps a single terms row. The two steps are not in one
        /// transaction, so a failed insert leaves the table empty and returns false.
        /// </summary>
        public async Task<bool> SaveTerms(AppTerms terms)
        {
            try
            {
                await _database.DeleteAllAsync<AppTerms>();
                await _database.InsertOrReplaceAsync(terms);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<ContactsResponse> GetContacts()
        {
            return _database.Table<ContactsResponse>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Follows the same single-row pattern as SaveTerms, here for the contacts response.
        /// </summary>
        public async Task<bool> SaveContacts(ContactsResponse contacts)
        {
            try
            {
                await _database.DeleteAllAsync<ContactsResponse>();
                await _database.InsertOrReplaceAsync(contacts);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<LatestTerms> GetLatestTerms()
        {
            return _database.Table<LatestTerms>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Follows the same delete-then-insert single-row pattern as SaveTerms.
        /// </summary>
        public async Task<bool> SaveLatestTerms(LatestTerms terms)
        {
            try
            {
                await _database.DeleteAllAsync<LatestTerms>();
                await _database.InsertOrReplaceAsync(terms);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the first parts row for the journey, or null when there is none.
        /// </summary>
        public Task<JourneyParts> GetJourneyParts(string id)
        {
            return _database.Table<JourneyParts>().Where(x => x.JourneyId == id).FirstOrDefaultAsync();
        }

        public Task<List<JourneyParts>> GetJourneyParts()
        {
            return _database.Table<JourneyParts>().ToListAsync();
        }


        /// <summary>
        /// Always returns true; a failed insert propagates to the caller instead.
        /// </summary>
        public async Task<bool> SaveJourneyParts(JourneyParts parts)
        {
            await _database.InsertOrReplaceAsync(parts);
            return true;
        }

        /// <summary>
        /// The three deletes are awaited, so the rows are gone when this returns and a failure
        /// reaches the caller.
        /// </summary>
        public async Task DeleteJourney(string journeyId)
        {
            await _database.Table<Journey>().DeleteAsync(x => x.Id == journeyId);
            await _database.Table<JourneyParts>().DeleteAsync(x => x.JourneyId == journeyId);
            // Parts and images are matched on JourneyId; a journey with neither just deletes zero
            // rows.
            await _database.Table<JourneyImage>().DeleteAsync(x => x.JourneyId == journeyId);
        }

        public async Task<bool> SaveJourneyImage(JourneyImage image)
        {
            await _database.InsertOrReplaceAsync(image);
            return true;
        }

        /// <summary>
        /// Images are looked up by journey and position together; gives null when that index has no
        /// image.
        /// </summary>
        public Task<JourneyImage> GetJourneyImage(string journeyId, int index)
        {
            return _database.Table<JourneyImage>().Where(x => x.JourneyId == journeyId && x.Index == index).FirstOrDefaultAsync();
        }

        /// <summary>
        /// As in GetUser, an empty table yields null, which GetDVLAInfo in DVLAService treats as a
        /// reason to refresh.
        /// </summary>
        public Task<DVLAInfo> GetDVLAInfo()
        {
            try
            {
                return _database.Table<DVLAInfo>().FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return Task.FromResult<DVLAInfo>(null);
            }
        }

        public Task<int> SaveDVLAInfo(DVLAInfo dvlaInfo)
        {
            return _database.InsertOrReplaceAsync(dvlaInfo);
        }

        public Task<List<ContentItem>> GetContentItems()
        {
            return _database.Table<ContentItem>().ToListAsync();
        }

        /// <summary>
        /// Exact match on Type; an unknown type gives an empty list.
        /// </summary>
        public Task<List<ContentItem>> GetContentItems(string type)
        {
            return _database.Table<ContentItem>().Where(x => x.Type == type).ToListAsync();
        }

        public Task<ContentItem> GetContentItemsById(string id)
        {
            // Gives null when absent, unlike GetNotificationsById.
            return _database.Table<ContentItem>().Where(x => x.Id == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveContentItem(ContentItem contentItem)
        {
            return _database.InsertOrReplaceAsync(contentItem);
        }

        /// <summary>
        /// DeleteAsync matches the row by its primary key.
        /// </summary>
        public Task DeleteContentItem(ContentItem contentItem)
        {
            return _database.DeleteAsync(contentItem);
        }

        /// <summary>
        /// Any error is swallowed, so a caller cannot tell whether content was removed.
        /// </summary>
        public async Task DeleteAllContent()
        {
            try
            {
                await _database.ExecuteAsync("DELETE FROM ContentItem");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The await sits inside the try, so an asynchronous failure also yields a fresh
        /// Statistics; an empty table still yields null.
        /// </summary>
        public async Task<Statistics> GetProgress()
        {
            try
            {
                return await _database.Table<Statistics>().FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Statistics();
            }
        }

        public Task<int> SaveProgress(Statistics statistics)
        {
            return _database.InsertOrReplaceAsync(statistics);
        }
    }
}
