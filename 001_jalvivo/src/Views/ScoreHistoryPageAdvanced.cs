namespace jalvivo.Views
{
    /// <summary>
    /// Score history for the Advanced and Expiring app types: the same history as the standard
    /// page, on the score page's view model.
    /// </summary>
    public class ScoreHistoryPageAdvanced : ScoreHistoryPage
    {
        public ScoreHistoryPageAdvanced(ViewModels.ScoreViewModel importedVM) : base(importedVM)
        {
        }
    }
}
