/*
 * SQLite row storing one DateTime per API name, keyed by Api.
 */
using System;
using SQLite;

namespace jalvivo.Models
{
    public class LastAPICheck
    {
        [PrimaryKey]
        public string Api { get; set; }
        public DateTime Date { get; set; }
    }
}
