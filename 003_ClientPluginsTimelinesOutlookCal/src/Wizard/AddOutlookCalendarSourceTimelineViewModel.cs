/*
 * Drives a wizard page that lets the user pick Outlook calendar folders, a name, an update
 * interval in minutes and a category flag for a new or existing Outlook calendar timeline. On view
 * load it lists the folders from OutlookCalendarImporter and, when editing, copies the stored
 * timeline's selection and settings into the bound properties. Leaving the page runs
 * EnsureConnection on the UI dispatcher, which normalizes the interval, writes the choices into
 * the timeline and imports today's events as a check. Only if that succeeds is the timeline added
 * to the shared wizard state's NewTimelines or ChangedTimelines; any exception lands in Error
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.OutlookCalendar.Properties;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Free text bound to the view; it is parsed as whole minutes only after EnsureConnection
        /// has replaced any non-integer text with "1".
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get { return this.updateInterval; }
            set
            {
                if (this.updateInterval == value)
                    return;

                this.updateInterval = value;
                this.OnPropertyChanged(nameof(this.UpdateInterval));
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;

                title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get { return outlookCalendars; }
            set
            {
                if (outlookCalendars == value)
                    return;

                outlookCalendars = value;
                this.OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get
            {
                return connectionStatusVisible;
            }
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                this.OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;

                error = value;
                this.OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// A null list or a single folder gives false, so the flag is true only when there are two
        /// or more folders to choose from.
        /// </summary>
        public bool MultipleCalendars => this.OutlookCalendars != null && this.OutlookCalendars.Count > 1;

        public bool UseCategories
        {
            get
            {
                return this.useCategories;
            }
            set
            {
                if (this.useCategories == value)
                    return;

                this.useCategories = value;
                this.OnPropertyChanged(nameof(this.UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            this.NextPageButtonText = Resources.NEW_TIMELINE_TITLE_DEFAULT;
            // Title is still null when the constructor runs, so this always assigns the default
            // name.
            this.Title = this.Title ?? Resources.NEW_TIMELINE_TITLE_DEFAULT;
            // This display text does not parse as an integer, so unless the user edits it,
            // EnsureConnection turns it into "1" and the timeline gets a one-minute interval.
            this.UpdateInterval = "1 " + Resources.MINUTES;
            this.HelpTopic = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            this.OutlookCalendars =
                OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(a => new OutlookCalendarModelItem { OutlookCalendarFolder = a })
                .ToList();

            // A lone folder is pre-checked so the page can be finished without ticking anything.
            if (this.OutlookCalendars.Count() == 1)
            {
                this.OutlookCalendars[0].IsChecked = true;
            }

            // Editing an existing timeline: the cast assumes it is an OutlookCalendarTimeline, and
            // folders are matched to stored calendars by name, not by id.
            if (this.State.Timeline != null)
            {
                var selectedCalendars = this.OutlookCalendars.Where(a => this.IsTimelineCalendar(a));
                selectedCalendars.Each(a => a.IsChecked = true);

                this.Title = string.IsNullOrEmpty(this.State.Timeline.Name)
                    ? Resources.UNTITLED_TIMELINE_NAME
                    : this.State.Timeline.Name;

                // Whole minutes round-trip, e.g. 5 minutes becomes "5", but a fractional value
                // such as 1.5 would fail int.TryParse later and be reset to "1".
                this.UpdateInterval = this.State.Timeline.MaxProcessingInterval.TotalMinutes.ToString();
                this.UseCategories = ((OutlookCalendarTimeline)this.State.Timeline).UseCategories;
            }

            this.OnPropertyChanged();
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The task only hops to the thread pool; Dispatcher.Invoke then runs EnsureConnection
            // synchronously on the UI thread, so Outlook access and the property change
            // notifications happen there while the caller awaits.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(new Func<bool>(this.EnsureConnection)));
        }

        /// <summary>
        /// Keeps the colour stored for a calendar of the same name when editing, otherwise returns
        /// a fixed default RGB colour. Two stored calendars with that name make SingleOrDefault
        /// throw, which the caller reports through Error.
        /// </summary>
        private int GetCalendarColor(string calendarName)
        {
            if (this.State.Timeline != null)
            {
                OutlookCalendar calendar = ((OutlookCalendarTimeline)this.State.Timeline).OutlookCalendars.SingleOrDefault(_ => _.Name == calendarName);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }

            return ColorHelper.FromRgb(0x44, 0x72, 0xC4);
        }

        /// <summary>
        /// Returns false without setting Error when nothing is checked; exceptions from any step,
        /// including parsing and the import, are caught and stored in Error.
        /// </summary>
        private bool CanMoveToNextPageInternal()
        {
            try
            {
                List<OutlookCalendar> outlookCalendar = this.OutlookCalendars
                    .Where(a => a.IsChecked)
                    .Select(a => SelectOutlookCalendar(a))
                    .ToList();

                int currentCount = outlookCalendar.Count();

                if (currentCount == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (this.State.Timeline == null)
                {
                    // A new timeline is created under OutlookCalendarTimeline's default GUID, and
                    // GuidId is set to the same value.
                    timeline = (OutlookCalendarTimeline)this.timelineFactory.CreateTimeline(OutlookCalendarTimeline.DEFAULT_GUID, OutlookCalendarTimeline.DEFAULT_GUID);
                    timeline.GuidId = OutlookCalendarTimeline.DEFAULT_GUID;
                }
                else
                {
                    timeline = (OutlookCalendarTimeline)this.State.Timeline;
                }

                timeline.Name = !string.IsNullOrEmpty(this.Title)
                    ? Title
                    : Resources.DEFAULT_TIMELINE_NAME;

                // int.Parse relies on EnsureConnection having already reset non-numeric text, e.g.
                // "15" becomes a 15-minute MaxProcessingInterval.
                int interval = !string.IsNullOrEmpty(UpdateInterval)
                    ? int.Parse(UpdateInterval)
                    : 1;
                timeline.MaxProcessingInterval = TimeSpan.FromMinutes(interval);

                timeline.OutlookCalendars = outlookCalendar;
                timeline.UseCategories = this.UseCategories;

                // Imports events from midnight today to midnight tomorrow with the chosen
                // calendars and category setting, so a failing Outlook connection throws here
                // before the timeline is added to the wizard state.
                OutlookCalendarImporter.GetEvents(
                    outlookCalendar,
                    this.UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().Date,
                    Clock.Now().AddDays(1).Date,
                    globalAppSettings.GetStubHelper(null, false).Value);

                timeline.SyncState = "";

                // The timeline is registered only after the import succeeds; an existing one goes
                // to ChangedTimelines rather than NewTimelines.
                if (this.State.Timeline == null)
                    this.State.NewTimelines.Add(timeline);
                else
                    this.State.ChangedTimelines.Add(timeline);

                return true;
            }
            catch (Exception ex)
            {
                Error = ex;
                return false;
            }
        }

        /// <summary>
        /// Single-page wizard: there is no next page, and this page reports itself as the last.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;

        private bool IsTimelineCalendar(OutlookCalendarModelItem a)
        {
            // Matches by folder name, so a renamed folder in Outlook is not pre-checked.
            return ((OutlookCalendarTimeline)this.State.Timeline).OutlookCalendars.Any(_ => _.Name == a.OutlookCalendarFolder.Name);
        }

        private bool EnsureConnection()
        {
            int num;
            // Empty or non-integer text such as "1 minutes" is replaced with "1" before
            // CanMoveToNextPageInternal calls int.Parse.
            if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out num))
                this.UpdateInterval = "1";

            if (CanMoveToNextPageInternal())
                return true;

            // Shown for any failure, including an empty selection; nothing in this class sets it
            // back to false.
            this.ConnectionStatusVisible = true;
            return false;
        }

        private OutlookCalendar SelectOutlookCalendar(OutlookCalendarModelItem a)
        {
            // Builds the stored calendar from the folder's id and name, reusing a previously saved
            // colour where one exists.
            OutlookCalendar outlookCalendar = new()
            {
                OutlookCalendarId = a.OutlookCalendarFolder.Id,
                Name = a.OutlookCalendarFolder.Name,
                Color = this.GetCalendarColor(a.OutlookCalendarFolder.Name)
            };

            return outlookCalendar;
        }
    }
}
