/*
 * Picks one FAQ item for a login-page banner, first refreshing the saved FAQ content from the
 * server when the timestamp is unset or stale. The timestamp is static, so all instances share one
 * throttle, and any failure is logged and returns false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using jalvivo.Models;
using jalvivo.ServicesCyvilio.LearnerDrivers.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class FAQBannerViewModel : BaseViewModel
    {
        private ContentItem showFaq;
        private static DateTime faqLoaded;

        public ContentItem ShowFAqQuestion
        {
            get { return this.showFaq; }
            set { SetProperty(ref this.showFaq, value); }
        }
        public async Task<bool> Load()
        {
            try
            {
                //only load every 5 minutes...
                if (faqLoaded == DateTime.MinValue || faqLoaded.AddMinutes(5) < DateTime.Now)
                {
                    ContentService contentService = new ContentService();
                    Console.WriteLine("getting from server");
                    await contentService.GetContentAndSave("faq");
                    // Set only after a successful save, so a failed fetch is tried again on the
                    // next call.
                    faqLoaded = DateTime.Now;
                }


                // Reads from the local database even when nothing was fetched, picking the first
                // faq item that is on the login page and not deleted, or null when there is none.
                ContentItem contentItem = (await App.Database.GetContentItems("faq")).Where(x => x.AvailableOnLoginPage == true && x.IsDeleted == false).FirstOrDefault();

                if (contentItem != null)
                {
                    ShowFAqQuestion = contentItem;
                }
                else
                {
                    ShowFAqQuestion = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

    }
}
