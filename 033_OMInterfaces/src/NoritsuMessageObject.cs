/*
 * Defines the callback signature and the message record passed to it. The record holds the sender,
 * time and text, output, order number, any exception, and a status.
 */
using System;

namespace OMInterfaces
{
    public delegate void NoritsuMessageHandler(MessageItem item);

    public struct MessageItem
    {
        public object sender;
        public string Time { get; set; }
        public string Message { get; set; }
        public string Output;
        public string OrderNumber;
        public Exception ExceptionError;
        public MessageStatus Status;
    }
}
