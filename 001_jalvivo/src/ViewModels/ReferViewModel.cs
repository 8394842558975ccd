/*
 * Loads referred friends through ReferService and copies counts, per-status lists, terms details
 * and the data time into bindable properties, with State set to "nofriends" or "hasfriends".
 * AddFriend and RemoveFriend call the service and, on success, start a forced reload with
 * LoadData(true) without awaiting it; RefreshCommand does the same. IsBusy is set and cleared
 * inside LoadData, so a reload requested while one is running is dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using jalvivo.Helpers;
using jalvivo.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using jalvivo.Models;
using System.Linq;
using System.Text.RegularExpressions;

namespace jalvivo.ViewModels
{
    public class ReferViewModel : BaseViewModel
    {
        private ReferService referService = new ReferService();

        public int FriendsPending { get { return friendsPending; } set { SetProperty(ref friendsPending, value); } }
        public int FriendsAccepted { get { return friendsAccepted; } set { SetProperty(ref friendsAccepted, value); } }
        public int FriendsCompleted { get { return friendsCompleted; } set { SetProperty(ref friendsCompleted, value); } }

        public List<Friend> Friends { get { return friends; } set { SetProperty(ref friends, value); } }

        public List<Friend> FriendsAcceptedList { get; set; }
        public List<Friend> FriendsPendingList { get; set; }
        public List<Friend> FriendsCompletedList { get; set; }

        public string RAFTermsHTML { get; set; }
        public string RAFTermsName { get; set; }
        public string RAFTermsVersion { get; set; }
        public bool RAFTermsSignatureRequired { get; set; }

        public DateTime DataTime { get { return dataTime; } set { SetProperty(ref dataTime, value); } }
        long dataTimeTicks;
        public long DataTimeTicks { get { return dataTimeTicks; } set { SetProperty(ref dataTimeTicks, value); } }

        private List<Friend> friends = new List<Friend>();

        private DateTime dataTime;
        private string viewState;
        private int friendsPending;
        private int friendsAccepted;
        private int friendsCompleted;

        Friend newFriend;
        public Friend NewFriend { get { return newFriend; } set { SetProperty(ref newFriend, value); } }

        public Friend SelectedFriend { get; set; }

        public string State { get { return viewState; } set { SetProperty(ref viewState, value); } }

        public ICommand RefreshCommand { get; set; }

        public ReferViewModel()
        {
            NewFriend = new Friend();

            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        /// <summary>
        /// Creates NewFriend but, unlike the parameterless constructor, no RefreshCommand.
        /// </summary>
        public ReferViewModel(bool shouldLoad) 
        {
            NewFriend = new Friend();
        }

        /// <summary>
        /// async void, so callers cannot await it; a failure of GetFriends is reported and clears
        /// IsBusy. IsBusy makes overlapping calls return at once.
        /// </summary>
        public async void LoadData(bool force)
        {
            if(IsBusy)
                return;

            IsBusy = true;

            (FriendGroups ret, DateTime updated) result;
            try
            {
                result = await referService.GetFriends(force, true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                IsBusy = false;
                return;
            }

            var friendGroup = result.Item1;

            // State is decided before the padding below, so it reflects the real number of friends
            // returned.
            if(friendGroup.FriendList.Count == 0)
                State = "nofriends";
            else
                State = "hasfriends";

            //Satisfy the visual requirement for 3 friends
            while (friendGroup.FriendList.Count < 3)
                friendGroup.FriendList.Add(new Friend());

            // The counts come from the group's own count fields and not from the list length, so
            // padding never raises them. For example, one real friend gives a list of three that
            // ends with two blank Friend objects, while the counts stay as the service sent them.
            FriendsPending = friendGroup.ReferredCount;
            FriendsAccepted = friendGroup.AcceptedCount;
            FriendsCompleted = friendGroup.CompletedCount;

            FriendsCompletedList = friendGroup.Completed;
            FriendsPendingList = friendGroup.Referred;
            FriendsAcceptedList = friendGroup.Accepted;

            RAFTermsSignatureRequired = friendGroup.TermsSignatureRequired;
            // The terms fields are overwritten only when a signature is required; otherwise values
            // from an earlier load stay in place.
            if(RAFTermsSignatureRequired)
            {
                RAFTermsVersion = friendGroup.TermsVersion;
                RAFTermsName = friendGroup.TermsName;
                RAFTermsHTML = friendGroup.TermsHtml;    
            }

            //Bind to items list
            Friends = friendGroup.FriendList;

            DataTime = result.Item2;
            DataTimeTicks = DataTime.Ticks;

            IsBusy = false;
        }

        /// <summary>
        /// Returns the service response either way. On success the reload is started but not
        /// awaited, so the caller gets the result before Friends changes.
        /// </summary>
        public async Task<ReferAFriendResponse> AddFriend()
        {
            var result = await referService.ReferFriend(NewFriend);
            if(result.IsSuccessful)
            {
                LoadData(true);
                return result;
            }
            else
            {
                return result;
            }
        }

        public async Task<bool> RemoveFriend(Friend friend)
        {
            if(await referService.RemoveFriend(friend))
            {
                LoadData(true);
                return true;
            }

            return false;
        }

        void ExecuteRefreshCommand()
        {
            LoadData(true);
        }

        /// <summary>
        /// Spaces and plus signs are stripped first. Then all three checks must hold: the
        /// unanchored pattern finds a 7 followed by nine digits, the text is at most 11 characters,
        /// and it starts with 07. For example, "07123 456789" becomes "07123456789", which is 11
        /// characters and passes, while "+447123456789" becomes "447123456789", which is 12
        /// characters and fails.
        /// </summary>
        public bool IsMobileNumberValid(string number)
        {
            number = number.Replace(" ", "").Replace("+", "");

            bool isValid = Regex.IsMatch(number, @"((\((\s\(0\)\s|\s0\s|\s)?)|0?)7\d{3}(\s)?\d{6}");

            if (number.ToString().Length > 11)
                isValid = false;

            if (!number.StartsWith("07"))
                isValid = false;

            return isValid;
        }
    }
}
