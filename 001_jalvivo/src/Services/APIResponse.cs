using System;

namespace jalvivo.Services
{
    /// <summary>
    /// One API call: its status code as text ("1" when there was no connection), the reply body,
    /// and what the Debug API page shows about it.
    /// </summary>
    public class APIResponse
    {
        public APIResponse(string responseCode, string response)
        {
            ResponseCode = responseCode;
            Response = response;
        }

        public string ResponseCode { get; set; }
        public string Response { get; set; }
        public string Uri { get; set; }
        public string ApiName { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan ResponseTime { get; set; }
    }
}
