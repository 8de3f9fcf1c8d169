/*
 * Drives the single wizard page where a user names an Exchange calendar timeline, sets its update
 * interval and tests the Office 365 connection. The constructor fills in default texts, and
 * OnViewLoaded replaces them from the wizard state when an existing timeline is being edited.
 * OnViewLoaded also passes that timeline to the shared credentials object. The test command
 * refreshes the authentication token and reads recent calendar items, recording the outcome in
 * IsAuthSuccess. The wizard host then calls CanMoveToNextPage, which runs Validate on the UI
 * thread; it passes only after a successful test, so the test must come before finishing.
 */
using System;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// View model for adding Exchange calendar source timeline.
    /// </summary>
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;

        /// <summary>
        /// The authentication and calendar services are used by TestConnection, and the credentials
        /// object receives the edited timeline in OnViewLoaded.
        /// </summary>
        private readonly Office365Authentication office365Authentication;
        private readonly Office365Credentials office365Credentials;
        private readonly Office365CalendarService office365CalenderService;
        /// <summary>
        /// Source of the default title and update interval texts through GetText.
        /// </summary>
        private readonly IPE iPE;
        private readonly GlobalAppSettings globalAppSettings;

        /// <summary>
        /// Set only when OnViewLoaded finds an existing timeline; TestConnection passes its
        /// negation to the token refresh, so an edit refreshes with false and a new timeline with
        /// true.
        /// </summary>
        private bool isEditing;

        private DelegateCommand testConnectionCommand;
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        /// <summary>
        /// Outcome of the last connection test; Validate refuses to finish until this is true, and
        /// OnViewLoaded never sets it, so an edit must also be tested.
        /// </summary>
        private bool isAuthSuccess;
        private Exception error;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddExchangeCalendarSourceTimelineViewModel"/> class.
        /// </summary>
        /// <param name="timelineFactory">Timeline factory.</param>
        /// <param name="timelineEntityFactory">Timeline entity factory.</param>
        /// <param name="credentials">Exchange credentials.</param>
        /// <param name="authentication">Exchange authentication.</param>
        /// <param name="office365CalenderService">Exchange calendar client.</param>
        /// <param name="iPE"><see cref="IPE"/>.</param>
        /// <param name="globalAppSettings"><see cref="GlobalAppSettings"/>.</param>
        public AddExchangeCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService,
            IPE iPE,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.office365Credentials = credentials;
            this.office365Authentication = authentication;
            this.office365CalenderService = office365CalenderService;
            this.iPE = iPE;
            this.globalAppSettings = globalAppSettings;

            // Defaults for a new timeline; going through the properties raises change
            // notifications for the bound controls.
            this.Title = this.iPE.GetText(Texts.ExchangeCalendarMVVM_Wizard_AddDefaultTitle, null);
            this.UpdateInterval = this.iPE.GetText(Texts.ExchangeCalendarMVVM_Wizard_AddDefaultUpdateInterval, null);
            this.HelpHref = WebTopics.HelpAddExchangeTimeline;
            this.ConnectionStatusVisible = false;
            // The connection status area stays hidden until a test fails or validation is refused.
            this.TestConnectionCommand = new DelegateCommand(this.TestConnection);
        }

        /// <summary>
        /// Gets or sets Test connection command.
        /// </summary>
        public DelegateCommand TestConnectionCommand
        {
            get => this.testConnectionCommand;
            set => this.testConnectionCommand = value;
        }

        /// <summary>
        /// Gets or sets update interval.
        /// </summary>
        public string UpdateInterval
        {
            get => this.updateInterval;
            set
            {
                // An equal value returns early so no redundant PropertyChanged event is raised;
                // the other setters follow the same pattern.
                if (this.updateInterval == value)
                {
                    return;
                }

                this.updateInterval = value;
                this.OnPropertyChanged("UpdateInterval");
            }
        }

        /// <summary>
        /// Gets or sets timeline title.
        /// </summary>
        public string Title
        {
            get => this.title;
            set
            {
                if (this.title == value)
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to connection status visible.
        /// </summary>
        public bool ConnectionStatusVisible
        {
            get => this.connectionStatusVisible;
            set
            {
                if (this.connectionStatusVisible == value)
                {
                    return;
                }

                this.connectionStatusVisible = value;
                this.OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether if authentication is successful.
        /// </summary>
        public bool IsAuthSuccess
        {
            get => this.isAuthSuccess;
            set
            {
                if (this.isAuthSuccess == value)
                {
                    return;
                }

                this.isAuthSuccess = value;
                this.OnPropertyChanged("IsAuthSuccess");
            }
        }

        /// <summary>
        /// Gets or sets error.
        /// </summary>
        public Exception Error
        {
            get => this.error;
            set
            {
                if (this.error == value)
                {
                    return;
                }

                this.error = value;
                this.OnPropertyChanged("Error");
            }
        }

        /// <inheritdoc />
        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // A non-null Timeline in the state marks an edit; with no state or no timeline, the
            // constructor defaults stay.
            if (this.State != null && this.State.Timeline != null)
            {
                // This is an edit.
                this.Title = string.IsNullOrEmpty(this.State.TimelineTitle)
                    ? this.iPE.GetText(Texts.ExchangeCalendarMVVM_Wizard_AddDefaultTitle, null)
                    : this.State.TimelineTitle;
                // The stored interval is shown as its ToString text, which Validate later checks
                // with int.TryParse.
                this.UpdateInterval = this.State.TimelineUpdateIntervalTime.ToString();

                if ((ExchangeCalendarTimeline)this.State.Timeline != null)
                {
                    // Hands the edited timeline to the shared credentials object before any
                    // connection test runs for it.
                    this.office365Credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)this.State.Timeline);
                }

                this.isEditing = true;
                // Asks the wizard host to re-check CanMoveToNextPage now that the fields hold the
                // edited values.
                this.NotifyCanMoveToNextPage();
            }
        }

        /// <summary>
        /// Test connection method.
        /// </summary>
        private async void TestConnection()
        {
            // Clears the previous result before a new attempt so an old error is not shown with
            // the new test.
            this.Error = null;
            this.ConnectionStatusVisible = false;

            // An exception from either the token refresh or the calendar read lands in the catch,
            // so a failure at either step counts as a failed test.
            try
            {
                // Test to see if we can connect to exchange and read calendar items.
                await this.office365Authentication
                    .RefreshTokenSilentlyAsync(!this.isEditing)
                    .ConfigureAwait(false);

                // Reads the last five hours of items only to prove access; reaching the next line
                // means both calls succeeded.
                var exchangeCalendarItems = await this.office365CalenderService.GetCalendarItems(DateTime.Now.AddHours(-5), DateTime.Now);
                this.IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                // Exposes the exception and shows the status area so the user can see why the test
                // failed; IsAuthSuccess false keeps Validate refusing to finish.
                this.Error = ex;
                this.ConnectionStatusVisible = true;
                this.IsAuthSuccess = false;
            }
        }

        /// <inheritdoc />
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No page follows, since IsLastPage is true and the wizard finishes from here.
            return null;
        }

        /// <inheritdoc />
        public override bool IsLastPage => true;

        /// <inheritdoc />
        public override Task<bool> CanMoveToNextPage()
        {
            // The pool thread blocks on the dispatcher, so Validate runs on the UI thread, where
            // it may change bound properties.
            return Task.Run<bool>(new Func<bool>(this.ValidateOnDispatcher));
        }

        /// <summary>
        /// Runs the page validation on the UI thread.
        /// </summary>
        private bool ValidateOnDispatcher()
        {
            return System.Windows.Application.Current.Dispatcher.Invoke<bool>(new Func<bool>(this.Validate));
        }

        /// <summary>
        /// Validates the page, resetting an invalid update interval to the default.
        /// </summary>
        private bool Validate()
        {
            // An empty or non-integer interval, such as "abc" or "1.5", is replaced by the default
            // text rather than rejected, so the interval alone never blocks finishing.
            if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out _))
            {
                this.UpdateInterval = this.iPE.GetText(Texts.ExchangeCalendarMVVM_Wizard_AddDefaultUpdateInterval, null);
            }

            // Only a successful connection test lets the wizard finish.
            if (this.IsAuthSuccess)
            {
                return true;
            }

            // Shows the connection status area to point the user at the missing or failed test.
            this.ConnectionStatusVisible = true;
            return false;
        }
    }
}
