// The client of the legacy Exchange calendar web service (SOAP 1.1, document/literal): only what the plug-in calls.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS
{
    /// <summary>
    /// The contract namespace names the XML elements of requests and replies, and
    /// XmlSerializerFormat makes WCF write the parameters with XmlSerializer instead of
    /// DataContractSerializer.
    /// </summary>
    [ServiceContract(Namespace = "urn:exchange365ws")]
    [XmlSerializerFormat]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = "urn:exchange365ws/FindCalendarItems", ReplyAction = "*")]
        CalendarItemType[] FindCalendarItems(CalendarViewType view);
    }

    /// <summary>
    /// Each call goes through the ClientBase channel built from the binding and address given to
    /// the constructor, and the class can be held as either the client or the contract.
    /// </summary>
    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public CalendarItemType[] FindCalendarItems(CalendarViewType view) => Channel.FindCalendarItems(view);
    }

    /// <summary>The window asked for: items that overlap StartDate..EndDate, at most MaxEntriesReturned.</summary>
    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }

        /// <summary>
        /// XmlSerializer writes MaxEntriesReturned only when this companion flag is true, so
        /// leaving it false omits the element from the request.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class CalendarItemType
    {
        public string UID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }

        /// <summary>
        /// The attendees arrive as Attendee elements inside RequiredAttendees.
        /// </summary>
        [XmlArrayItem("Attendee")]
        public string[] RequiredAttendees { get; set; }
    }
}
