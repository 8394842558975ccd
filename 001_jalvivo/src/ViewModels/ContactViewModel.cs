/*
 * Loads call-centre contact details and works out whether the centre is open now, producing a
 * message about the time left, today's opening or the next opening. LoadData fetches the contacts,
 * then UpdateOpenTimes takes today's hours and calls IsCallCentreOpen, which also sets
 * TimeRemaining. The call-option flags depend on CallCenterOpen, so they are set after the open
 * check. The portal address and name are picked from App.User.BranchCode.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using jalvivo.Models;

namespace jalvivo.ViewModels
{
    public class ContactViewModel : BaseViewModel
    {
        private Models.ContactsResponse _contactsResponse;
        private string _timeRemaining;
        private bool _callCentreOpen;
        private bool _showRenewals;
        private bool _showCustomerService;

        /// <summary>
        /// A mock service is chosen when App.MockMode is set, otherwise the real one; the choice is
        /// fixed when the object is built.
        /// </summary>
        private Interfaces.IContactsService _contactsService;

        public Models.ContactsResponse Contacts
        {
            get { return _contactsResponse; }
            set { SetProperty(ref _contactsResponse, value); }
        }

        /// <summary>
        /// Only UpdateOpenTimes writes this; with no contacts it keeps its last value.
        /// </summary>
        public bool CallCenterOpen
        {
            get { return _callCentreOpen; }
            set { SetProperty(ref _callCentreOpen, value); }
        }

        public bool ShowRenewals
        {
            get { return _showRenewals; }
            set { SetProperty(ref _showRenewals, value); }
        }

        public bool ShowCustomerService
        {
            get { return _showCustomerService; }
            set { SetProperty(ref _showCustomerService, value); }
        }

        public string TimeRemaining
        {
            get { return _timeRemaining; }
            set { SetProperty(ref _timeRemaining, value); }
        }

        public string PortalAddress
        {
            get
            {
                // An unknown or null branch code keeps this default, and several codes map to the
                // same result.
                string retVal = "https://northfield.portal.example/";

                switch (App.User.BranchCode)
                {
                    case "AF-CC":
                        retVal = "https://northfield.portal.example/";
                        break;
                    case "AF-AG":
                        retVal = "https://northfield.portal.example/";
                        break;
                    case "HIC-CC":
                        retVal = "https://westbrook.portal.example/";
                        break;
                    case "HIC-AG":
                        retVal = "https://westbrook.portal.example/";
                        break;
                    case "AF-ST":
                        retVal = "https://westbrookvan.portal.example/";
                        break;
                    case "HIC-ST":
                        retVal = "https://westbrook.portal.example/";
                        break;
                }

                return retVal;
            }
        }

        public string PortalName
        {
            get
            {
                // Uses the same branch mapping as PortalAddress; an unmatched code keeps this
                // default name, which matches none of the case values.
                string retVal = "MyNorthfield Portal";

                switch (App.User.BranchCode)
                {
                    case "AF-CC":
                        retVal = "MyNorthfield";
                        break;
                    case "AF-AG":
                        retVal = "MyNorthfield";
                        break;
                    case "HIC-CC":
                        retVal = "MyWestbrook";
                        break;
                    case "HIC-AG":
                        retVal = "MyWestbrook";
                        break;
                    case "AF-ST":
                        retVal = "MyWestbrook";
                        break;
                    case "HIC-ST":
                        retVal = "MyWestbrook";
                        break;
                }

                return retVal;
            }
        }



        public ContactViewModel()
        {
            if (App.MockMode)
            {
                _contactsService = new Services.MockContacts();
            }
            else
            {
                _contactsService = new Services.ContactsService();
            }


        }

        private string NextOpenTime()
        {
            // Walks forward from tomorrow, wrapping Saturday (6) to Sunday (0), and returns the
            // first non-empty open time. On Friday (5) it checks 6, 0, 1 and so on, ending at
            // today a week later, and returns empty when no day has hours.
            int day = (int)DateTime.Today.DayOfWeek;

            for (int w = 0; w < 7; w++)
            {
                day++;
                if (day > 6) day = 0;

                string res = Contacts.GetOpenTime(day);
                if (res != "")
                    return res;
            }
            return "";
        }

        public void UpdateOpenTimes()
        {
            if (Contacts == null)
            {
                return; //no contact info to update the open times..
            }

            // Only today's From and To are passed; the result sets CallCenterOpen and, through
            // IsCallCentreOpen, TimeRemaining.
            switch (DateTime.Today.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.MondayFrom, Contacts.MondayTo);
                    break;
                case DayOfWeek.Tuesday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.TuesdayFrom, Contacts.TuesdayTo);
                    break;
                case DayOfWeek.Wednesday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.WednesdayFrom, Contacts.WednesdayTo);
                    break;
                case DayOfWeek.Thursday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.ThursdayFrom, Contacts.ThursdayTo);
                    break;
                case DayOfWeek.Friday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.FridayFrom, Contacts.FridayTo);
                    break;
                case DayOfWeek.Saturday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.SaturdayFrom, Contacts.SaturdayTo);
                    break;
                case DayOfWeek.Sunday:
                    CallCenterOpen = IsCallCentreOpen(DateTime.Now.TimeOfDay, Contacts.SundayFrom, Contacts.SundayTo);
                    break;
            }
        }

        private bool IsCallCentreOpen(TimeSpan now, TimeSpan start, TimeSpan end)
        {
            bool isOpen = false;
            // Both bounds are exclusive, so at exactly start or end the final branch reports
            // closed and gives the next opening.
            if (now > start && now < end)
            {
                isOpen = true;

                // Closing at 17:30 when it is 15:10 gives a diff of 2:20 and the text 2 hrs and 20
                // minutes. Minutes are shown only above 2, so with under an hour and 2 minutes or
                // less left, only the prefix and the full stop remain.
                TimeSpan diff = TimeSpan.FromTicks(end.Subtract(DateTime.Now.TimeOfDay).Ticks);

                string timeleft = "Call Centre closes in ";

                if (diff.Hours > 0)
                    timeleft += diff.Hours.ToString() + " hrs";
                if (diff.Hours > 0 && diff.Minutes > 2)
                    timeleft += " and ";
                if (diff.Minutes > 2)
                    timeleft += diff.Minutes.ToString() + " minutes";

                timeleft += ".";

                TimeRemaining = timeleft;
            }
            else if (now < start)
            {
                // Minutes are padded to two digits, so a 9:05 start reads opens today at 9:05.
                TimeRemaining = String.Format("Call Centre opens today at {0}:{1:00}.", start.Hours, start.Minutes);
            }
            else
            {
                // Covers any time after closing; if NextOpenTime returns empty, the text ends at
                // Opens followed by nothing.
                TimeRemaining = "Call Centre Closed. Opens " + NextOpenTime();
                isOpen = false;
            }

            return isOpen;
        }

        public async void LoadData()
        {
            IsBusy = true;

            var res = await _contactsService.GetContacts(false);
            Contacts = res.Item1;

            UpdateOpenTimes();


            // Renewals and customer-service call options are shown only when Contacts allows them
            // and the centre is open right now; UpdateOpenTimes must run first to set
            // CallCenterOpen. With no contact data both stay hidden.
            ShowRenewals = Contacts?.AllowRenewalsCalls == true;
            ShowCustomerService = Contacts?.AllowCustomerServiceCalls == true;

            if (CallCenterOpen == false)
            {
                ShowRenewals = false;
                ShowCustomerService = false;
            }

            IsBusy = false;
        }

    }
}
