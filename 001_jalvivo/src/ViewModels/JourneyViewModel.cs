/*
 * Holds one journey's image and a Pt part for a page to bind to; only JourneyImage raises change
 * notifications.
 */
using jalvivo.Models;

namespace jalvivo.ViewModels
{
    public class JourneyViewModel : BaseViewModel
    {
        JourneyImage _journeyImage;
        public JourneyImage JourneyImage
        {
            get => _journeyImage;
            set => SetProperty(ref _journeyImage, value);
        }

        public Pt JourneyPart { get; set; }
    }
}
