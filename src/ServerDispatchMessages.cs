using System;
using System.Collections;
using System.Collections.Generic;
using SonicDash.Constants;

/// <summary>
/// The player's server inbox as last fetched with GetMessages.hl. The first fetch of a session
/// raises OnInboxMessagesFetched; a later one that brings a newer message raises
/// OnInboxMessagesHasNewMessage.
/// </summary>
public class ServerDispatchMessages
{
    public class MessageEntry
    {
        public long MessageID;
        public int MessageType;
        public int Flags;
        public string Caption;
        public string Body;
        public string GiftProductId;
        public int GiftQuantity;
        public int EventId;
    }

    private static List<MessageEntry> s_messages;
    private static long s_lastFetchedMessageId;

    /// <summary>
    /// Null until the first fetch of the session.
    /// </summary>
    public static List<MessageEntry> Messages
    {
        get { return s_messages; }
    }

    /// <summary>
    /// The highest message id fetched so far.
    /// </summary>
    public static long LastFetchedMessageId
    {
        get { return s_lastFetchedMessageId; }
    }

    /// <summary>
    /// A new session starts with nothing fetched.
    /// </summary>
    public static void Clear()
    {
        s_messages = null;
        s_lastFetchedMessageId = 0;
    }

    /// <summary>
    /// Coroutine: one GetMessages.hl round trip.
    /// </summary>
    public static IEnumerator Fetch()
    {
        return CTNetGetMessages.send(GetMessagesCallback);
    }

    private static void GetMessagesCallback(int status, object value)
    {
        if (status != CTNet.STATUS_SUCCESS)
        {
            return;
        }
        CTNetTypes.MessageItem[] items = ((CTNetTypes.GetMessagesResponse)value).Messages ?? new CTNetTypes.MessageItem[0];
        List<MessageEntry> messages = new List<MessageEntry>();
        long newest = 0;
        foreach (CTNetTypes.MessageItem item in items)
        {
            MessageEntry entry = new MessageEntry();
            entry.MessageID = item.MessageId;
            entry.MessageType = item.MessageType;
            entry.Flags = item.Flags;
            entry.Caption = item.Caption;
            entry.Body = item.Body;
            entry.GiftProductId = item.GiftProductId;
            entry.GiftQuantity = item.GiftQuantity;
            entry.EventId = item.EventId;
            messages.Add(entry);
            newest = Math.Max(newest, item.MessageId);
        }
        bool firstFetch = s_messages == null;
        s_messages = messages;
        if (firstFetch)
        {
            HLEventDispatch.GenerateEvent(EventNames.OnInboxMessagesFetched);
        }
        else if (newest > s_lastFetchedMessageId)
        {
            HLEventDispatch.GenerateEvent(EventNames.OnInboxMessagesHasNewMessage);
        }
        s_lastFetchedMessageId = Math.Max(newest, s_lastFetchedMessageId);
    }
}
