/*
 * Fetches calendar items for one account and date range from the Office 365 Exchange Web Services
 * endpoint. The public method builds an HTTPS client with Basic credentials and a calendar view
 * capped at 500 entries, then passes both to the private overload. That overload sends a shallow
 * FindItem against the calendar folder, throws on a non-success reply, and returns an empty
 * sequence when no items come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            // Transport mode sends the requests over HTTPS, and Basic means the username and
            // password set below go in each request's authorization header.
            var binding = new BasicHttpBinding
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.Transport,
                    Transport =
                    {
                        ClientCredentialType = HttpClientCredentialType.Basic
                    }
                }
            };
            var endpoint = new EndpointAddress(url);

            var client = new ExchangeServicePortTypeClient(binding, endpoint);
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType() { StartDate = from, EndDate = to };
            calendarView.MaxEntriesReturned = 500;
            // Without this Specified flag the serializer leaves out the 500 cap.
            calendarView.MaxEntriesReturnedSpecified = true;

            // find calendar items
            return GetCalendarItems(client, calendarView);
        }

        private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            FindItemType request;
            request = new FindItemType();

            request.ParentFolderIds = new[] { new DistinguishedFolderIdType() };
            ((DistinguishedFolderIdType)request.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;

            var shape = new ItemResponseShapeType() { BaseShape = DefaultShapeNamesType.Default };
            request.ItemShape = shape;
            request.Item = calendarView;
            request.Traversal = ItemQueryTraversalType.Shallow;

            // Only the time-precision header is supplied; the other headers are passed as null.
            var response = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, request));

            // The request names one folder, so only the first response message is read.
            var calendarResponse = response.FindItemResponse1.ResponseMessages.Items[0];
            if (calendarResponse.ResponseClass != ResponseClassType.Success)
                throw new Exception($"Response error {calendarResponse.ResponseCode}: {calendarResponse.MessageText}");

            var items = (ArrayOfRealItemsType)((FindItemResponseMessageType)calendarResponse).RootFolder.Item;

            var calendarItems = items.Items;

            // Cast is lazy, so an element that is not a CalendarItemType throws only when the
            // sequence is enumerated.
            return calendarItems?.Cast<CalendarItemType>() ?? Enumerable.Empty<CalendarItemType>();
        }
    }
}
