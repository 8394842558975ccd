/*
 * Keeps a local copy of the user's friend and referral groups and sends remove and refer requests
 * to the server. GetFriends refreshes the cache when it is forced, on first use, or when the last
 * successful check is over an hour old. It then reads the groups from SQLite and optionally sorts
 * each stored friend into a group list by its Group text. RemoveFriend and ReferFriend each build
 * a query from the user token and the friend's trimmed, escaped details and turn the response code
 * into a result.
 */
using System;
using System.Threading.Tasks;
using jalvivo.Helpers;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    public class ReferService : APIConnector
    {
        public ReferService()
        {
        }

        /// <summary>
        /// forceApi requests a server refresh even when the cache is fresh. includeFriends controls
        /// whether the individual friends are loaded into the group lists.
        /// </summary>
        public async Task<(FriendGroups ret, DateTime updated)> GetFriends(bool forceApi, bool includeFriends)
        {
            FriendGroups ret = new FriendGroups();
            var check = await App.Database.GetAPICheck("friends");
            if (check == null)
            {
                // DateTime.MinValue marks that no refresh has succeeded yet. It is also the update
                // time returned if this first refresh fails.
                check = new LastAPICheck { Api = "friends", Date = DateTime.MinValue };
                forceApi = true;
            }
            else if (check.Date < DateTime.Now.AddHours(-1))
                forceApi = true;

            if (forceApi)
            {
                if (await GetFriendsFromServer())
                {
                    check.Date = DateTime.Now;
                    App.Database.SaveLastAPICheck(check);
                }
            }


            // If nothing is stored, the empty FriendGroups created above is returned.
            var friendgroups = await App.Database.GetFriendGroups();
            if (friendgroups != null)
            {
                ret = friendgroups;

                if (includeFriends)
                {
                    var friends = await App.Database.GetFriends();
                    // Each friend is matched by exact, case-sensitive Group text. A friend whose
                    // Group is none of the four values is left out of every list.
                    foreach (var item in friends)
                    {
                        if(item.Group=="friendlist")
                        {
                            ret.FriendList.Add(item);
                        }
                        if(item.Group == "accepted")
                        {
                            ret.Accepted.Add(item);
                        }
                        if(item.Group == "referred")
                        {
                            ret.Referred.Add(item);
                        }
                        if(item.Group == "completed")
                        {
                            ret.Completed.Add(item);
                        }
                    }
                }
            }

            // The update time is the last successful server check.
            return (ret: ret, updated: check.Date);
        }

        async Task<bool> GetFriendsFromServer()
        {
            var query = "api/mobileappv2/friends?itxAppId={0}";
            var APICallURL = string.Format(query, App.User.Token);
            var apiResponse = await this.APICall(APICallURL, "friends");

            if (apiResponse.ResponseCode == "200")
            {
                try
                {
                    var friends = JsonConvert.DeserializeObject<FriendGroups>(apiResponse.Response);

                    // Stored friends are cleared before the new groups are saved, so the cache
                    // holds only what the latest reply contained.
                    await App.Database.ClearFriends();
                    await App.Database.SaveFriendGroups(friends);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    return false;
                }

                // True is returned only when the reply was parsed and saved, so a failure leaves
                // the check date where it was and the next load asks again.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true only for a 200 response. Any other code gives false, and the response body
        /// is not read.
        /// </summary>
        public async Task<bool> RemoveFriend(Friend friend)
        {
            var query = "api/mobileappv2/removefriend?itxAppId={0}&surname={1}&mobile={2}";
            // Surname and mobile number are trimmed and escaped for the query. A null value
            // throws before any call is made.
            var APICallURL = string.Format(query, App.User.Token, Uri.EscapeDataString(friend.Surname.Trim()), Uri.EscapeDataString(friend.MobileNumber.Trim()));
            var apiResponse = await this.APICall(APICallURL, "removefriend");

            if (apiResponse.ResponseCode == "200")
            {
                return true;
            }
            else
                return false;
        }

        public async Task<ReferAFriendResponse> ReferFriend(Friend friend)
        {
            ReferAFriendResponse ret = new ReferAFriendResponse();

            var query = "api/mobileappv2/referfriend?itxAppId={0}&surname={1}&mobile={2}&firstName={3}&isLearner={4}&isExisting={5}";
            // IsLearner and IsExisting are formatted straight into the query without escaping. The
            // three text fields are trimmed and escaped, and a null in any of them throws before
            // the call.
            var APICallURL = string.Format(query, App.User.Token, Uri.EscapeDataString(friend.Surname.Trim()), Uri.EscapeDataString(friend.MobileNumber.Trim()), Uri.EscapeDataString(friend.FirstName.Trim()), friend.IsLearner, friend.IsExisting);
            var apiResponse = await this.APICall(APICallURL, "referfriend");

            // Every response code other than 200 is reported as "400" with IsSuccessful false.
            if (apiResponse.ResponseCode == "200")
            {
                ret.IsSuccessful = true;
                ret.ResponseCode = "200";
            }
            else if (apiResponse.ResponseCode == "400")
            {
                ret.IsSuccessful = false;
                ret.ResponseCode = "400";
                ret.Message = apiResponse.Response;
            }
            else if (apiResponse.ResponseCode == "404")
            {
                // A 404 is reported the same way as a 400, with the server's reply text as the
                // message.
                ret.IsSuccessful = false;
                ret.ResponseCode = "400";
                ret.Message = apiResponse.Response;
            }
            else
            {
                // For any other code the message is the code itself. A 500 reply, for example,
                // gives ResponseCode "400" and Message "500".
                ret.IsSuccessful = false;
                ret.ResponseCode = "400";
                ret.Message = apiResponse.ResponseCode;
            }

            return ret;
        }
    }
}
