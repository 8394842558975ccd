/*
 * Plain holder for a terms version, its HTML and its name.
 */
using System;

namespace jalvivo.Models
{
    public class LatestTerms
    {
        public string Version { get; set; }
        public string AppTermsHtml { get; set; }
        public string TermsName { get; set; }
    }
}
