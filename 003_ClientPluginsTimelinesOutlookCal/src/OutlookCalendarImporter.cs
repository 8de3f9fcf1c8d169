/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into activities, and
 * lists Outlook folders for the user to pick from. GetEvents starts Outlook and builds groups from
 * the Outlook categories. For each requested calendar it then opens the folder, filters items to
 * the from–to window, and converts each kept item into an activity. That activity's group comes
 * either from the item's first category or from its subject. GetAllCalendarFolders walks the
 * folder tree recursively through AddFolders, with every reflective call there going through the
 * InvokeMember helper, and the Outlook application object is released in a finally block in both
 * public methods.
 */
using System.Runtime.InteropServices;
using Activity = Finkit.ManicTime.Plugins.Activities.Activity;
using Group = Finkit.ManicTime.Plugins.Groups.Group;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Returns one activity per kept appointment across all given calendars; an empty calendar list
    /// yields an empty array. When useCategories is set, grouping follows the item's first Outlook
    /// category and falls back to the calendar's own group; otherwise there is one group per
    /// distinct subject. The two factories supply the Group and Activity instances that are filled
    /// in here, and dayStartShift only affects which all-day events are kept.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories,
        Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to,
        TimeSpan dayStartShift)
    {
        dynamic? outlook = null;

        try
        {
            try
            {
                try
                {
                    // Creation is attempted up to three times. A FileNotFoundException carrying
                    // exactly the class-factory message is logged and retried, and a COMException
                    // from either of the first two attempts is logged and retried once more; any
                    // other exception propagates.
                    outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                } // end try;
                catch (FileNotFoundException ex)
                {
                    if (ex.Message != "Classfactory cannot supply requested class")
                        throw;

                    Logger.Error(ex);
                    outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                } // end catch;
            } // end try;
            catch (COMException ex)
            {
                Logger.Error(ex);

                outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            } // end catch;

            // Session and the MAPI namespace are fetched separately: the session resolves
            // calendars that have a stored ID, while the namespace supplies categories and the
            // default folder.
            var session = outlook!.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null,
                outlook, new object[] { });
            var nameSpace = outlook.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null,
                outlook, new object[] { "MAPI" });
            var events = new List<Activity>();

            var listGroup = new OutlookGroups();

            try
            {
                // Every Outlook category becomes a group whose name, external ID and group ID are
                // the category name, so GetGroup can later match an item's first category by name;
                // a COMException here is swallowed and leaves the list without category groups.
                dynamic categories = nameSpace.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null,
                    nameSpace, new object[] { });

                foreach (dynamic category in categories)
                {
                    Group dynGroup = getNewGroup();
                    dynGroup.Name = category.Name;
                    dynGroup.ExternalId = dynGroup.Name;
                    // The Outlook color index is converted to an ARGB value; an index outside 0–25
                    // throws ArgumentException, which the COMException handler below does not
                    // catch.
                    dynGroup.Color = OutlookGroups.MapOutlookColorToColor((int)category.Color);
                    dynGroup.ExternalGroupId = dynGroup.ExternalId;
                    listGroup.Add(dynGroup);
                } // end foreach;

                Marshal.ReleaseComObject(categories);
            } // end try;
            catch (COMException)
            {
            } // end catch;

            // Restrict filter that keeps items overlapping the window: an item qualifies when it
            // starts before to and ends after from, so an item from 08:00 to 10:00 passes for a
            // window from 09:00 to 17:00. Times are written with minute precision.
            string filter = "[Start] < '" + to.ToString("MM/dd/yyyy HH:mm") + "' AND " +
                            "[End] > '" + from.ToString("MM/dd/yyyy HH:mm") + "'";

            foreach (var outlookCalendar in outlookCalendars)
            {
                dynamic folder;
                // A calendar without an ID reads the namespace's default folder for the fixed
                // folder kind passed below; otherwise its stored EntryID is resolved through the
                // session.
                if (outlookCalendar.OutlookCalendarId == null)
                {
                    folder = nameSpace.GetType().InvokeMember("GetDefaultFolder",
                        System.Reflection.BindingFlags.InvokeMethod, null, nameSpace,
                        new object[] { 9 });
                } // end if;
                else
                {
                    folder = session.GetType().InvokeMember("GetFolderFromID",
                        System.Reflection.BindingFlags.InvokeMethod, null, session,
                        new object[] { outlookCalendar.OutlookCalendarId });
                } // end if;

                dynamic items = folder.GetType()
                    .InvokeMember("Items", System.Reflection.BindingFlags.InvokeMethod, null, folder, null);

                // Each calendar gets its own fallback group carrying the calendar's name and
                // color. SetDefaultGroup swaps out the previous calendar's fallback, so category
                // lookups for this calendar fall back to this group.
                Group calendarGroup = getNewGroup();
                calendarGroup.Color = outlookCalendar.Color;
                calendarGroup.Name = outlookCalendar.Name;
                calendarGroup.ExternalGroupId = calendarGroup.Name;
                calendarGroup.ExternalId = outlookCalendar.OutlookCalendarId;
                listGroup.SetDefaultGroup(calendarGroup);

                // Items are sorted by start ascending before IncludeRecurrences is switched on and
                // Restrict is called, so that recurring appointments come back as individual
                // occurrences in the restricted collection.
                items.GetType().InvokeMember("Sort", System.Reflection.BindingFlags.InvokeMethod, null,
                    items, new object[] { "[Start]", false });
                items.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null,
                    items, new object[] { true });

                dynamic restrictedItems = items.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null,
                    items, new object[] { filter });

                dynamic item = restrictedItems.GetType().InvokeMember("GetFirst",
                    System.Reflection.BindingFlags.InvokeMethod, null, restrictedItems, null);

                // Subject groups are keyed by lowercased subject and rebuilt for each calendar, so
                // "Standup" and "standup" share one group within a calendar but not across
                // calendars.
                Dictionary<string, Group> listGroupsFromEventSubjects =
                    new Dictionary<string, Group>();

                // Iterates with GetFirst and GetNext; the loop ends when Outlook returns null
                // after the last item.
                while (item != null)
                {
                    var start = (DateTime)item.GetType().InvokeMember("Start",
                        System.Reflection.BindingFlags.GetProperty, null, item, null);
                    var end = (DateTime)item.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty,
                        null, item, null);

                    var isAllDayEvent = (bool)item.GetType().InvokeMember("AllDayEvent",
                        System.Reflection.BindingFlags.GetProperty, null, item, null);

                    // Second check on top of the Restrict filter. Timed items must touch the
                    // window and have positive length; they are clipped later. All-day items are
                    // kept when their start date is no later than from plus dayStartShift, so with
                    // from at midnight and a 4-hour shift, an all-day item starting that day is
                    // kept.
                    if ((!isAllDayEvent && start <= to && end >= @from && start < end) ||
                        (isAllDayEvent && start.Date <= @from + dayStartShift)
                       ) // Filter out activities that are outside way of time the that we are fetching
                    {
                        string entryId = item.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                            null, item, null);
                        string subject = item.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty,
                            null, item, null);
                        string location = item.GetType().InvokeMember("Location",
                            System.Reflection.BindingFlags.GetProperty, null, item, null);
                        string meetingOrganizer = item.GetType().InvokeMember("MeetingOrganizer",
                            System.Reflection.BindingFlags.GetProperty, null, item, null);
                        string organizer = item.GetType()
                            .InvokeMember("Organizer", System.Reflection.BindingFlags.GetProperty, null, item, null);
                        string categoriesString = item.GetType().InvokeMember("Categories",
                            System.Reflection.BindingFlags.GetProperty, null, item, null);

                        var evnt = getNewActivity();
                        evnt.ExternalId = entryId;
                        // Name is the subject, with " (From: organizer)" appended when
                        // MeetingOrganizer is non-blank; the leading empty string turns a null
                        // subject into an empty prefix.
                        evnt.Name = "" + subject +
                                    (meetingOrganizer.IsNullOrWhiteSpace()
                                        ? "" // or you are the organizer
                                        : " (From: " + meetingOrganizer + ")");

                        if (useCategories)
                        {
                            // Only the first comma-separated category decides the group; an
                            // unmatched or empty category falls back to this calendar's default
                            // group.
                            evnt.Group = listGroup.GetGroup(categoriesString);
                        } // end if;
                        else
                        {
                            string groupName = subject;

                            if (!listGroupsFromEventSubjects.ContainsKey(groupName.ToLower()))
                            {
                                Group group = getNewGroup();
                                group.Name = groupName;
                                group.ExternalId = group.Name;
                                // The group color comes from MurMurHash3.HashString of the subject
                                // text as first seen in this calendar.
                                group.Color = MurMurHash3.HashString(groupName);
                                group.ExternalGroupId = groupName;
                                listGroupsFromEventSubjects.Add(groupName.ToLower(), group);
                            } // end if;

                            evnt.Group = listGroupsFromEventSubjects[groupName.ToLower()];
                        } // end if;

                        // Tooltip cases: neither location nor organizer gives an empty string;
                        // only an organizer gives the organizer; only a location gives "Where:
                        // location"; both give "Where: location", a newline, then the organizer.
                        evnt.Tooltip = (location.IsNullOrWhiteSpace() && organizer.IsNullOrWhiteSpace()
                            ? ""
                            : location.IsNullOrWhiteSpace()
                                ? organizer
                                : organizer.IsNullOrWhiteSpace()
                                    ? "Where: " + location
                                    : "Where: " + location + Environment.NewLine + organizer);


                        // All-day items span the whole requested window rather than their own
                        // dates. Timed items are clipped to it, so 08:00–10:00 against a
                        // 09:00–17:00 window becomes 09:00–10:00.
                        if (isAllDayEvent)
                        {
                            evnt.DateTimeTimeRange = new DateTimeRange(@from, to);
                            evnt.IsAllDayEvent = true;
                        } // end if;
                        else
                        {
                            evnt.DateTimeTimeRange = new DateTimeRange(start < from ? from : start, end > to ? to : end);
                        } // end if;

                        events.Add(evnt);
                    } // end if;

                    // Each item's COM reference is released before moving on, so references are
                    // not held for the whole loop.
                    item = Marshal.ReleaseComObject(item);
                    item = restrictedItems.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null,
                        restrictedItems, null);
                } // end while;

                // Per-calendar COM objects are released after the loop, innermost first.
                Marshal.ReleaseComObject(restrictedItems);
                Marshal.ReleaseComObject(items);
                Marshal.ReleaseComObject(folder);
            } // end foreach;

            // Clean up
            Marshal.ReleaseComObject(nameSpace);
            Marshal.ReleaseComObject(session);

            return events.ToArray();
        } // end try;
        finally
        {
            // Runs even when an earlier step throws, so the Outlook application reference is
            // released on exceptions as well as on return.
            if (outlook != null)
                Marshal.ReleaseComObject(outlook);
        } // end finally;
    } // end method;

    /// <summary>
    /// Starts from the session's top-level folders at depth 0. Each returned entry carries a
    /// slash-joined folder path as Name and the folder's EntryID as Id.
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        object? outlook = null;
        try
        {
            outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!);
            object session = InvokeMember(outlook!, "Session", System.Reflection.BindingFlags.GetProperty);
            object folders = InvokeMember(session, "Folders", System.Reflection.BindingFlags.GetProperty);

            var list = new List<OutlookCalendarFolder>();
            AddFolders(list, "", folders, 0);

            Marshal.ReleaseComObject(session);
            Marshal.ReleaseComObject(folders);

            return list;
        } // end try;
        finally
        {
            if (outlook != null)
                Marshal.ReleaseComObject(outlook);
        } // end finally;
    } // end method;

    /// <summary>
    /// Adds folders whose DefaultItemType is 1 and recurses into children. Folders of that type are
    /// always descended, while others are descended only at depth 0 or 1. For example, a folder at
    /// Mailbox/Inbox/Sub/Cal is not reached, because Sub sits at depth 2 and is not of that type.
    /// </summary>
    private static void AddFolders(List<OutlookCalendarFolder> list, string prefix, object folders, int depth)
    {
        object? folder = InvokeMember(folders, "GetFirst", System.Reflection.BindingFlags.InvokeMethod, null);
        while (folder != null)
        {
            try
            {
                int defaultItemType = (int)InvokeMember(folder, "DefaultItemType",
                    System.Reflection.BindingFlags.GetProperty);
                object name = InvokeMember(folder, "Name", System.Reflection.BindingFlags.GetProperty);
                // The top level has an empty prefix, so names join as "Mailbox/Calendar".
                string fullName = string.IsNullOrEmpty(prefix) ? name.ToString() : prefix + "/" + name?.ToString();

                if (defaultItemType == 1)
                {
                    object entryId = InvokeMember(folder, "EntryID", System.Reflection.BindingFlags.GetProperty);
                    list.Add(new OutlookCalendarFolder { Name = fullName, Id = entryId.ToString() });
                } // end if;

                object subFolders = InvokeMember(folder, "Folders", System.Reflection.BindingFlags.GetProperty);
                if (defaultItemType == 1 || depth <= 1)
                    AddFolders(list, fullName, subFolders, depth + 1);

                Marshal.ReleaseComObject(subFolders);
            } // end try;
            catch (Exception ex)
            {
                // A failure on one folder is logged and skipped; the finally block still releases
                // that folder and fetches the next sibling, so the walk continues.
                Logger.Error(ex);
            } // end catch;
            finally
            {
                Marshal.ReleaseComObject(folder);
                folder = InvokeMember(folders, "GetNext", System.Reflection.BindingFlags.InvokeMethod, null);
            } // end finally;
        } // end while;
    } // end method;

    /// <summary>
    /// Thin wrapper over Type.InvokeMember with the default binder; omitting args passes an empty
    /// array.
    /// </summary>
    private static object InvokeMember(object target, string name, System.Reflection.BindingFlags flags,
        params object[] args)
    {
        return target.GetType().InvokeMember(name, flags, null, target, args);
    } // end method;
} // end class;
