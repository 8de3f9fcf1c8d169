/*
 * A wizard page view model that creates a Google Calendar timeline or edits an existing one,
 * letting the user pick which calendars it shows. For a new timeline, the authorize command
 * fetches credentials under a random per-page user key and then loads the calendar list for that
 * key. For an existing timeline, the list is loaded on view load with the timeline's stored key,
 * and its previously chosen calendars are pre-selected. Moving next writes the selected calendars
 * into the timeline and queues it in the wizard state's new or changed collection.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;

        public DelegateCommand AuthorizeCommand { get; private set; }

        public string Title
        {
            get => title;

            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;

            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                // Raises two more change notifications, whose property names come from the string
                // table.
                OnPropertyChanged(StringTable.GetString(13242));
                OnPropertyChanged(StringTable.GetString(13263));
            }
        }

        public Exception Error
        {
            get => error;

            set
            {
                if (error == value)
                    return;

                error = value;
                // Every change of value, including the reset to null at the start of OnAuthorize,
                // is passed to MessageDialog.ShowError before the change is announced.
                MessageDialog.ShowError(error);
                OnPropertyChanged(StringTable.GetString(13087));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public bool CanAuthorize
        {
            get => canAuthorize;
            set
            {
                if (canAuthorize == value)
                    return;

                canAuthorize = value;
                OnPropertyChanged(nameof(CanAuthorize));
            }
        }

        /// <summary>
        /// True when editing an existing timeline or once credentials were obtained, but only while
        /// no error is set. For example, an edit whose calendar list failed to load sets Error, so
        /// this becomes false.
        /// </summary>
        public bool ConnectionSuccessful => (State.Timeline != null || credential != null) && Error == null;

        /// <summary>
        /// Generated once per page instance. SaveTimeline stores it on a new timeline, so later
        /// loads of that timeline ask for the calendar list under the same key that was authorized
        /// here.
        /// </summary>
        private readonly string userKey = Guid.NewGuid().ToString();
        /// <summary>
        /// Non-null only while OnAuthorize is awaiting credentials; OnCancel relies on this to tell
        /// whether there is anything to abort.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private bool canAuthorize = true;
        private UserCredential credential;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Title = Resources.ResourceManager.GetString(StringTable.GetString(13160));
            NameTextBoxText = Resources.ResourceManager.GetString(StringTable.GetString(13160));
            HelpButtonWebLink = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// Back navigation is allowed only for a new timeline. For an existing one, the name box is
        /// prefilled, using a resource fallback when the stored name is empty. The calendar list is
        /// then loaded, and any failure is reported through Error rather than thrown out of this
        /// async void method.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = State.Timeline == null;
            if (!isNewTimeline)
            {
                NameTextBoxText = string.IsNullOrEmpty(State.Timeline.Name)
                    ? Resources.ResourceManager.GetString(StringTable.GetString(12895))
                    : State.Timeline.Name;
                try
                {
                    await LoadCalendarList();
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }

            Wizard.CanGoBack = isNewTimeline;
        }

        /// <summary>
        /// A cancelled credential request is swallowed without setting Error, and credential keeps
        /// its earlier value. Any other failure clears credential and reports the exception.
        /// </summary>
        private async void OnAuthorize()
        {
            try
            {
                CanAuthorize = false;
                ConnectionStatusVisible = false;
                Error = null;
                cancellationSource = new CancellationTokenSource();

                await ValidateCredentials(cancellationSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                credential = null;
                Error = e;
            }
            finally
            {
                // Runs on every outcome, so the authorize button is re-enabled and OnCancel sees
                // no pending authorization.
                ConnectionStatusVisible = true;
                CanAuthorize = true;
                cancellationSource = null;
            }

            // The calendar list is fetched only after credentials exist. Its failure sets Error,
            // which in turn makes ConnectionSuccessful false and keeps Next disabled.
            if (credential != null)
            {
                try
                {
                    await LoadCalendarList();
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }

            OnPropertyChanged(StringTable.GetString(12896));
            IsNextEnabled = ConnectionSuccessful;
        }

        private async Task<bool> ValidateCredentials(CancellationToken cancellationToken)
        {
            // Stores the credential in the field that OnAuthorize and SaveTimeline read
            // afterwards.
            credential = await googleCalendarService.GetCredentialsAsync(userKey, cancellationToken);
            return credential != null;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // Starts a task that synchronously invokes SaveTimeline on the application dispatcher,
            // so its property changes and state updates happen on the UI thread.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => SaveTimeline()));
        }

        private bool SaveTimeline()
        {
            // Next stays disabled after a save. Only the no-selection path turns it back on, so
            // the user can correct the choice.
            IsNextEnabled = false;

            GoogleCalendarTimeline timeline;
            if (State.Timeline == null)
            {
                // A new timeline cannot be saved before authorization; the method returns false
                // without reporting an error.
                if (credential == null)
                    return false;

                timeline = (GoogleCalendarTimeline)timelineFactory.CreateTimeline(StringTable.GetString(13495), StringTable.GetString(13486));
                timeline.Description = "";
                timeline.TimelineType = StringTable.GetString(13495);
                timeline.UserKey = userKey;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.Timeline;
            }

            timeline.Name = string.IsNullOrEmpty(NameTextBoxText)
                ? Resources.ResourceManager.GetString(StringTable.GetString(13446))
                : NameTextBoxText;
            // The refresh interval is read as a number of minutes.
            timeline.UpdateInterval = TimeSpan.FromMinutes(DataTables.GetDouble(0));

            // A list that was never loaded counts as empty, so it leads to the no-selection error
            // below.
            var selectedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(item => item.IsSelected).ToArray();
            if (!selectedCalendars.Any())
            {
                Error = new Exception(StringTable.GetString(13549));
                IsNextEnabled = true;
                return false;
            }

            timeline.CalendarsToShow = selectedCalendars.Select(item => item.Value).ToArray();

            // New timelines are queued for creation; edited ones are queued as changes.
            if (State.Timeline == null)
                State.NewTimelines.Add(timeline);
            else
                State.ChangedTimelines.Add(timeline);

            return true;
        }

        private async Task LoadCalendarList()
        {
            // A new timeline uses this page's freshly authorized key; an existing one uses the key
            // it was saved with.
            var timeline = (GoogleCalendarTimeline)State.Timeline;
            if (timeline == null)
            {
                CalendarList = await googleCalendarService.GetCalendarList(userKey);
            }
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(timeline.UserKey);

                // Marks a returned item selected when its Value is among the saved calendars. For
                // example, saved {a, c} and returned a, b, c leaves a and c selected, while b
                // keeps whatever state the service returned.
                if (timeline.CalendarsToShow != null)
                    CalendarList.Each(item =>
                    {
                        if (timeline.CalendarsToShow.Contains(item.Value))
                            item.IsSelected = true;
                    });
            }

            // Reached only when loading succeeded, because an exception skips this line.
            CalendarListVisible = true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the final page, so there is no following page.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Acts only while authorization is pending: it cancels the credential request and sets
            // the result to Cancel. Otherwise this override does nothing.
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
                Result = MessageButtons.Cancel;
            }
        }
    }
}
