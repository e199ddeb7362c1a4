// Stand-in for the generated Exchange Web Services client (namespace Exchange365WS): the types and
// members that the Exchange calendar timeline calls. ExchangeServicePortTypeClient answers FindItem
// from the mailboxes it is given (user name and password checked, the calendar view's range and
// MaxEntriesReturned applied), with no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Exchange365WS
{
    /// <summary>A mailbox of the stand-in: its password and its calendar.</summary>
    public class Mailbox
    {
        public string Password { get; set; }
        public CalendarItemType[] Items { get; set; }
    }

    public class ExchangeServicePortTypeClient
    {
        /// <summary>The mailboxes by user name.</summary>
        public static IDictionary<string, Mailbox> Mailboxes { get; set; } = new Dictionary<string, Mailbox>();

        /// <summary>
        /// The binding and address are ignored here; the real client sends its requests to that
        /// address.
        /// </summary>
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
        {
        }

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public FindItemResponse FindItem(FindItemRequest request)
        {
            var user = ClientCredentials.UserName;
            ResponseMessageType message;
            if (user.UserName == null || !Mailboxes.TryGetValue(user.UserName, out var mailbox) || mailbox.Password != user.Password)
            {
                message = new ResponseMessageType { ResponseClass = ResponseClassType.Error, ResponseCode = ResponseCodeType.ErrorAccessDenied, MessageText = "The user name or password is not valid." };
            }
            else
            {
                var view = (CalendarViewType)request.FindItem.Item;
                var items = (mailbox.Items ?? Array.Empty<CalendarItemType>())
                    .Where(i => i.Start.ToUniversalTime() < view.EndDate.ToUniversalTime() && i.End.ToUniversalTime() > view.StartDate.ToUniversalTime())
                    .OrderBy(i => i.Start.ToUniversalTime())
                    .Take(view.MaxEntriesReturnedSpecified ? view.MaxEntriesReturned : int.MaxValue)
                    .ToArray();
                message = new FindItemResponseMessageType { ResponseClass = ResponseClassType.Success, ResponseCode = ResponseCodeType.NoError, RootFolder = new FindItemParentType { Item = new ArrayOfRealItemsType { Items = items } } };
            }
            return new FindItemResponse { FindItemResponse1 = new FindItemResponseType { ResponseMessages = new ArrayOfResponseMessagesType { Items = new[] { message } } } };
        }
    }

    public class FindItemRequest
    {
        /// <summary>
        /// Only findItem is kept; the real request also carries the impersonation, culture,
        /// version, precision and time zone values.
        /// </summary>
        public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture, object requestServerVersion, DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
        {
            FindItem = findItem;
        }

        public FindItemType FindItem { get; }
    }

    public enum DateTimePrecisionType { Seconds }

    public class FindItemType
    {
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
        public object Item { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
    }

    public abstract class BaseFolderIdType
    {
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    public enum DistinguishedFolderIdNameType { calendar }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    public enum DefaultShapeNamesType { Default }

    public enum ItemQueryTraversalType { Shallow }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class FindItemResponse
    {
        public FindItemResponseType FindItemResponse1 { get; set; }
    }

    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public enum ResponseClassType { Success, Error }

    public enum ResponseCodeType { NoError, ErrorAccessDenied }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public ResponseCodeType ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class FindItemParentType
    {
        public object Item { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public CalendarItemType[] Items { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string[] Categories { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
    }
}
