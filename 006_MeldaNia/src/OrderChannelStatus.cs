using System;

namespace MeldaNia
{
    /// <summary>
    /// Status flags of an order or a job. The main window compares the values as numbers, so the
    /// declared order matters: flags below HasMessage still let an order print; from HasMessage up
    /// they stop it (only "printed" can be set); from Printed up (Printed, GrayedOut, Printing)
    /// every action is off, and a job of an order at GrayedOut or above cannot print.
    /// </summary>
    [Flags]
    public enum OrderChannelStatus
    {
        Ok = 0,
        Ready = 1 << 0,
        New = 1 << 1,
        IgnoredImages = 1 << 2,
        HasMessage = 1 << 3,
        NoChannel = 1 << 4,
        NoJob = 1 << 5,
        JobError = 1 << 6,
        OrderError = 1 << 7,
        Error = 1 << 8,
        NotRendered = 1 << 9,
        RenderingError = 1 << 10,
        PreRender = 1 << 11,
        MissingImages = 1 << 12,
        PageMissing = 1 << 13,
        NotFulfilled = 1 << 14,
        OutsourcedToOtherStore = 1 << 15,
        Fulfilled = 1 << 16,
        Instant = 1 << 17,
        InstantPrint = 1 << 18,
        Shortcut = 1 << 19,
        Hold = 1 << 20,
        Closed = 1 << 21,
        AutoClose = 1 << 22,
        AwaitingPrinting = 1 << 23,
        Printed = 1 << 24,
        GrayedOut = 1 << 25,
        Printing = 1 << 26
    }
}
