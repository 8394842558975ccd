/*
 * Result of a refer-a-friend request: success flag, message and code.
 */
namespace jalvivo.Models
{
    public class ReferAFriendResponse
    {
        public bool IsSuccessful { get; set; }

        public string Message { get; set; }

        public string ResponseCode { get; set; }
    }
}
