/*
 * Turns one event of the calendar service's JSON into an Office365CalendarItem through a read-only
 * Newtonsoft converter. ReadJson loads the event as a JObject and picks each field by its JSON
 * path, and WriteJson throws because CanWrite turns writing off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>An event of the Office 365 calendar, as the importer reads it.</summary>
    public class Office365CalendarItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The initializer supplies a location before any JSON is read; ReadJson replaces it with
        /// one whose DisplayName is null when the event has no location.
        /// </summary>
        public Office365Location Location { get; set; } = new Office365Location();
        public List<string> Attendees { get; set; }
        public bool IsAllDay { get; set; }
        public Office365DateTime Start { get; set; }
        public Office365DateTime End { get; set; }
    }

    public class Office365Location
    {
        public string DisplayName { get; set; }
    }

    public class Office365DateTime
    {
        public DateTime DateTime { get; set; }
    }

    /// <summary>Reads an event of the calendar service's JSON (id, subject, location, attendees, isAllDay, start,
    /// end) into an Office365CalendarItem.</summary>
    public class Convertor : JsonConverter<Office365CalendarItem>
    {
        public override bool CanWrite => false;

        public override Office365CalendarItem ReadJson(JsonReader reader, Type objectType, Office365CalendarItem existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);
            return new Office365CalendarItem
            {
                Id = (string)item["id"],
                Title = (string)item["subject"],
                Location = new Office365Location { DisplayName = (string)item["location"]?["displayName"] },
                Attendees = item["attendees"]?.Select(a => (string)a["emailAddress"]?["name"]).ToList(),
                IsAllDay = (bool?)item["isAllDay"] ?? false,
                Start = new Office365DateTime { DateTime = (DateTime)item["start"]["dateTime"] },
                End = new Office365DateTime { DateTime = (DateTime)item["end"]["dateTime"] }
            };
        }

        public override void WriteJson(JsonWriter writer, Office365CalendarItem value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
