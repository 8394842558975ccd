using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.Helpers;
using jalvivo.ViewModels;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScorePage : ContentPage
    {
        public ScorePage()
        {
            InitializeComponent();

            var arg = App.mainViewModel.MonthlyScore;
            var usableParams = arg.Params.FindAll((p) => p.isValidParam() == true);
            // Only params passing isValidParam count toward the maximum, at 4 times 3 points each;
            // for example, 5 usable params give 60.
            double maxscore = (usableParams.Count * 4) * 3;

            // monthlyParam still receives every param, including the invalid ones.
            this.BindingContext = new { monthlyScore = arg.Score, maxScore = maxscore, monthlyParam = arg.Params, FirstAshScore = FirstAshScore, FirstAshText = _firstashtext, FirstAshBackColor = FirstAshBackColor, GaugeBoundary = App.highlightScore, FirstAshPoint = _firstashscore };
        }
    }
}
