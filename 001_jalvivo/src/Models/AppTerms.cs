namespace jalvivo.Models
{
    /// <summary>
    /// The app's terms as sent by the server, with whether the user still has to sign them.
    /// </summary>
    public class AppTerms
    {
        public bool AppTermsSignatureRequired { get; set; }
        public string Version { get; set; }
        public string TermsName { get; set; }
        public string AppTermsHtml { get; set; }
    }
}
