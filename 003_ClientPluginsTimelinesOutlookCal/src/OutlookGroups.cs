/*
 * Holds the groups available to calendar items and resolves an item's categories to one of them.
 * It is a list of Group that also tracks one default group. SetDefaultGroup keeps that default in
 * the list while removing the previous one, and GetGroup returns it when no category matches.
 * MapOutlookColorToColor is a static helper that turns an Outlook category color index into an
 * ARGB integer for new groups.
 */
using System.Drawing;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Null until SetDefaultGroup is called; GetGroup throws InvalidOperationException before
        /// then.
        /// </summary>
        private Group defaultGroup;
        public Group DefaultGroup => defaultGroup;

        public void SetDefaultGroup(Group defaultGroup)
        {
            // Removing the previous default first means switching calendars leaves only the
            // current default in the list; on the first call the field is still null.
            if (Contains(this.defaultGroup))
                Remove(this.defaultGroup);
            this.defaultGroup = defaultGroup;
            Add(this.defaultGroup);
        }

        /// <summary>
        /// Each index from 0 to 25 builds a color from three component values read from
        /// ResourceData, at full opacity because the three-argument FromArgb is used; case 19 uses
        /// 0 for its last component. Any other index throws ArgumentException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            return outlookColor switch
            {
                0 => Color.FromArgb(ResourceData.GetInt(4), ResourceData.GetInt(5), ResourceData.GetInt(6)).ToArgb(),
                1 => Color.FromArgb(ResourceData.GetInt(7), ResourceData.GetInt(8), ResourceData.GetInt(9)).ToArgb(),
                2 => Color.FromArgb(ResourceData.GetInt(10), ResourceData.GetInt(11), ResourceData.GetInt(12)).ToArgb(),
                3 => Color.FromArgb(ResourceData.GetInt(13), ResourceData.GetInt(14), ResourceData.GetInt(15)).ToArgb(),
                4 => Color.FromArgb(ResourceData.GetInt(16), ResourceData.GetInt(17), ResourceData.GetInt(18)).ToArgb(),
                5 => Color.FromArgb(ResourceData.GetInt(19), ResourceData.GetInt(20), ResourceData.GetInt(21)).ToArgb(),
                6 => Color.FromArgb(ResourceData.GetInt(22), ResourceData.GetInt(23), ResourceData.GetInt(24)).ToArgb(),
                7 => Color.FromArgb(ResourceData.GetInt(25), ResourceData.GetInt(26), ResourceData.GetInt(27)).ToArgb(),
                8 => Color.FromArgb(ResourceData.GetInt(28), ResourceData.GetInt(29), ResourceData.GetInt(30)).ToArgb(),
                9 => Color.FromArgb(ResourceData.GetInt(31), ResourceData.GetInt(8), ResourceData.GetInt(32)).ToArgb(),
                10 => Color.FromArgb(ResourceData.GetInt(33), ResourceData.GetInt(34), ResourceData.GetInt(35)).ToArgb(),
                11 => Color.FromArgb(ResourceData.GetInt(33), ResourceData.GetInt(36), ResourceData.GetInt(23)).ToArgb(),
                12 => Color.FromArgb(ResourceData.GetInt(37), ResourceData.GetInt(38), ResourceData.GetInt(39)).ToArgb(),
                13 => Color.FromArgb(ResourceData.GetInt(40), ResourceData.GetInt(40), ResourceData.GetInt(40)).ToArgb(),
                14 => Color.FromArgb(ResourceData.GetInt(41), ResourceData.GetInt(41), ResourceData.GetInt(41)).ToArgb(),
                15 => Color.FromArgb(ResourceData.GetInt(42), ResourceData.GetInt(42), ResourceData.GetInt(42)).ToArgb(),
                16 => Color.FromArgb(ResourceData.GetInt(43), ResourceData.GetInt(44), ResourceData.GetInt(45)).ToArgb(),
                17 => Color.FromArgb(ResourceData.GetInt(32), ResourceData.GetInt(46), ResourceData.GetInt(47)).ToArgb(),
                18 => Color.FromArgb(ResourceData.GetInt(48), ResourceData.GetInt(49), ResourceData.GetInt(50)).ToArgb(),
                19 => Color.FromArgb(ResourceData.GetInt(51), ResourceData.GetInt(52), 0).ToArgb(),
                20 => Color.FromArgb(ResourceData.GetInt(53), ResourceData.GetInt(15), ResourceData.GetInt(54)).ToArgb(),
                21 => Color.FromArgb(ResourceData.GetInt(55), ResourceData.GetInt(56), ResourceData.GetInt(57)).ToArgb(),
                22 => Color.FromArgb(ResourceData.GetInt(58), ResourceData.GetInt(59), ResourceData.GetInt(60)).ToArgb(),
                23 => Color.FromArgb(ResourceData.GetInt(61), ResourceData.GetInt(62), ResourceData.GetInt(63)).ToArgb(),
                24 => Color.FromArgb(ResourceData.GetInt(64), ResourceData.GetInt(65), ResourceData.GetInt(66)).ToArgb(),
                25 => Color.FromArgb(ResourceData.GetInt(67), ResourceData.GetInt(68), ResourceData.GetInt(37)).ToArgb(),
                _ => throw new ArgumentException("Unknown Outlook Color: ")
            };
        } // end method;

        /// <summary>
        /// Only the first comma-separated category is used, trimmed and matched by exact,
        /// case-sensitive name against the groups in list order. For "Blue, Red" the first group
        /// named "Blue" is returned if present, otherwise the default. A null or empty string also
        /// yields the default.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (defaultGroup == null)
                throw new InvalidOperationException("Default group should be set first.");

            if (string.IsNullOrEmpty(categories))
                return defaultGroup;

            string category = categories.Split(',').First().Trim();
            Group group = this.FirstOrDefault(a => a.Name == category);
            return group ?? defaultGroup;
        } // end method;
    } // end class
} // end namespace
