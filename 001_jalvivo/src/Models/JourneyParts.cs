/*
 * SQLite row holding a journey's raw JSON string, keyed by JourneyId, with its BoxId.
 */
using SQLite;

namespace jalvivo.Models
{
    public class JourneyParts
    {
        [PrimaryKey]
        public string JourneyId { get; set; }
        public string BoxId { get; set; }
        private string json;
        public string JourneyJSON { get { return json; } set { json = value; } }
    }
}
