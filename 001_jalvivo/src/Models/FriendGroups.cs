/*
 * Referral summary kept as one SQLite row: counts, money earned and the current terms text with
 * its version. The four friend lists are marked [Ignore], so they are never stored. They must be
 * filled after each load.
 */
using System.Collections.Generic;
using SQLite;

namespace jalvivo.Models
{
    public class FriendGroups
    {
        /// <summary>
        /// Defaults to key 1, so saved summaries replace one another under the same row.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public bool IsQualified { get; set; }
        public decimal MoneyEarned { get; set; }
        public int AcceptedCount { get; set; }
        public int CompletedCount { get; set; }
        public int ReferredCount { get; set; }

        public bool TermsSignatureRequired { get; set; }
        public string TermsHtml { get; set; }
        public string TermsVersion { get; set; }
        public string TermsName { get; set; }

        [Ignore] public List<Friend> Accepted { get; set; }
        [Ignore] public List<Friend> Completed { get; set; }
        [Ignore] public List<Friend> Referred { get; set; }
        [Ignore] public List<Friend> FriendList { get; set; }

        /// <summary>
        /// Starting all four lists empty means callers can add to them without a null check.
        /// </summary>
        public FriendGroups()
        {
            FriendList = new List<Friend>();
            Completed = new List<Friend>();
            Referred = new List<Friend>();
            Accepted = new List<Friend>();
        }
    }
}
