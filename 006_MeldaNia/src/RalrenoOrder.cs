/*
 * Models one loaded print order for a WPF view. The constructor copies the parsed order fields
 * into properties and a Customer, and points each job back at this order. The status flags live in
 * MeldaNiatatus, and OrderStatus, IsSelected and IsPrinted read and write through it. Changes
 * raise PropertyChanged so bound views refresh Brush and Details, which turn the flags into a
 * colour and a text. Details puts a header, built once on first read, in front of text that is
 * rebuilt from the current flags on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Media;
using OMPrintInterfaces;

namespace MeldaNia
{
    public class RalrenoOrder : INotifyPropertyChanged
    {
        /// <summary>
        /// Set to the colour the Brush getter picks on each read and returned straight away, so it
        /// holds only the last colour computed, never a cached one.
        /// </summary>
        private Brush _brush;
        /// <summary>
        /// Read only by DetailsConstant. When it is not blank, the header shows a "Kiosk:" line in
        /// place of the "Source:" channel line.
        /// </summary>
        private readonly string _kioskId;
        /// <summary>
        /// May be null. Each pair becomes an indented " key: value" line at the end of the details
        /// header, in the dictionary's enumeration order.
        /// </summary>
        private readonly Dictionary<string, string> _customCheckoutFields;

        public string TransactionId { get; set; }
        /// <summary>
        /// Readonly, so the instance is never replaced. The constructor fills its fields in place.
        /// </summary>
        public readonly Customer Customer = new Customer();
        /// <summary>
        /// Holds the order's status flags and its printed and selected state; OrderStatus,
        /// IsPrinted and IsSelected read and write it. Orders start as NoChannel until a status is
        /// assigned.
        /// </summary>
        public OrderStatusProperty MeldaNiatatus { get; } = new OrderStatusProperty { OrderStatus = OrderChannelStatus.NoChannel };

        public SelectedOrderJobStatus SelectedOrderJobStatus { get; } = new SelectedOrderJobStatus();
        /// <summary>
        /// Static, so it is shared by every order. It is read only when an order's header text is
        /// first built, so changing it later leaves headers that are already cached unchanged.
        /// </summary>
        public static bool UseBusinessName;

        /// <summary>
        /// Stores every argument as given and does no validation. The dictionaries are kept by
        /// reference, not copied.
        /// </summary>
        public RalrenoOrder(string path, DateTime? orderDate, string businessName, string ordernumber, string orderStatus, List<RalrenoJob> jobs, string firstName, string lastName, string company, string address, string email, string phone, string store, string currentStore, string billingStore, string comment, bool isPhotogift, string channel, string kioskOrderId, string kioskId, Dictionary<string, string> custom_checkout_fields, Dictionary<string, string> printingOrderOptions, string transactionId, bool beenPaid, string preRenderedFile)
        {
            Channel = channel;
            OrderDate = orderDate;
            KioskOrderId = kioskOrderId;
            _kioskId = kioskId;
            BeenPaid = beenPaid;
            PreRenderedFile = preRenderedFile;
            TransactionId = transactionId;
            OrderNumber = ordernumber;
            YmlOrderStatus = orderStatus;
            BusinessName = businessName;
            Customer.Company = company;
            PrintingOrderOptions = printingOrderOptions;
            Store = store;
            CurrentStore = currentStore;
            BillingStore = billingStore;
            // The collection is built from the items of jobs. Each job then gets this order as its
            // RalrenoOrder, so a job can reach its parent order.
            JobsinOrder = new ObservableCollection<RalrenoJob>(jobs);
            foreach (var p in JobsinOrder)
                p.RalrenoOrder = this;
            Path = path;
            // C# concatenation treats null as empty, so first "Ann" with last null gives "Ann "
            // and then "Ann". Both names null gives an empty name.
            Customer.CustomerName = (firstName + " " + lastName).Trim();
            Customer.Address = address;
            Customer.Email = email;
            Customer.Phone = phone;
            Comment = comment;
            IsPhotoGift = isPhotogift;
            _customCheckoutFields = custom_checkout_fields;
        }

        public Dictionary<string, string> PrintingOrderOptions { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Channel { get; private set; }
        public string BusinessName { get; private set; }
        private string Store { get; set; }
        private string CurrentStore { get; set; }
        private string BillingStore { get; set; }
        public string Path { get; private set; }
        public DateTime? OrderDate { get; set; }
        public string OrderNumber { get; }
        /// <summary>
        /// The :order_status text of order.yml, as read.
        /// </summary>
        public string YmlOrderStatus { get; }

        /// <summary>
        /// For order number "1234" and customer "Ann Lee" this gives "1234 (Ann Lee)".
        /// </summary>
        public string OrderDisplay => OrderNumber + " (" + Customer.CustomerName + ")";

        /// <summary>
        /// OrderError wins over every other flag. After that, the first flag that matches in this
        /// fixed order picks the colour, so an order with both Printing and JobError shows
        /// DarkGray. When none of the listed flags matches, the colour is Black.
        /// </summary>
        public Brush Brush
        {
            get
            {
                if (OrderStatus.HasFlag(OrderChannelStatus.OrderError))
                {
                    _brush = Brushes.OrangeRed;
                    return _brush;
                }

                if ((OrderStatus & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled)
                    _brush = Brushes.DarkKhaki;
                else if ((OrderStatus & OrderChannelStatus.NoChannel) == OrderChannelStatus.NoChannel)
                    _brush = Brushes.Red;
                else if ((OrderStatus & OrderChannelStatus.Printing) == OrderChannelStatus.Printing)
                    _brush = Brushes.DarkGray;
                else if ((OrderStatus & OrderChannelStatus.AwaitingPrinting) == OrderChannelStatus.AwaitingPrinting)
                    _brush = Brushes.LightSlateGray;
                else if ((OrderStatus & OrderChannelStatus.NoJob) == OrderChannelStatus.NoJob)
                    _brush = new SolidColorBrush(Color.FromArgb(255, 40, 40, 40));
                else if ((OrderStatus & OrderChannelStatus.JobError) == OrderChannelStatus.JobError)
                    _brush = Brushes.DarkRed;
                else if ((OrderStatus & OrderChannelStatus.NotRendered) == OrderChannelStatus.NotRendered)
                    _brush = Brushes.DarkGoldenrod;
                else if ((OrderStatus & OrderChannelStatus.RenderingError) == OrderChannelStatus.RenderingError)
                    _brush = Brushes.DarkGoldenrod;
                else if ((OrderStatus & OrderChannelStatus.MissingImages) == OrderChannelStatus.MissingImages)
                    _brush = Brushes.DarkRed;
                else
                    _brush = Brushes.Black;
                return _brush;
            }
        }

        private SuccessStatus _success1;

        /// <summary>
        /// The setter also raises PrintingStatus, because that colour is derived only from this
        /// value. Setting the same value raises nothing.
        /// </summary>
        public SuccessStatus PrintedSuccess
        {
            get => _success1;
            set
            {
                if (value == _success1)
                    return;
                _success1 = value;
                NotifyPropertyChanged(nameof(PrintedSuccess));
                NotifyPropertyChanged(nameof(PrintingStatus));
            }
        }

        /// <summary>
        /// FailedToPrint, FailedToProcess and Error map to red, CanceledByUser to goldenrod and
        /// Resume to blue. Every other value, the default one included, falls through to green.
        /// </summary>
        public Brush PrintingStatus
        {
            get
            {
                if (PrintedSuccess == SuccessStatus.FailedToPrint || PrintedSuccess == SuccessStatus.FailedToProcess || PrintedSuccess == SuccessStatus.Error)
                    return Brushes.Red;
                if (PrintedSuccess == SuccessStatus.CanceledByUser)
                    return Brushes.Goldenrod;
                if (PrintedSuccess == SuccessStatus.Resume)
                    return Brushes.Blue;
                return Brushes.Green;
            }
        }

        /// <summary>
        /// True clears MissingImages and false sets it. The HasFlag checks make the XOR remove the
        /// flag only, never add it. A repeated call leaves OrderStatus unchanged and raises no
        /// events.
        /// </summary>
        public void ChangeMissingImagesStatus(bool isPresent)
        {
            if (isPresent)
            {
                if (OrderStatus.HasFlag(OrderChannelStatus.MissingImages))
                    OrderStatus ^= OrderChannelStatus.MissingImages;
            }
            else
            {
                if (!OrderStatus.HasFlag(OrderChannelStatus.MissingImages))
                    OrderStatus |= OrderChannelStatus.MissingImages;
            }
        }

        /// <summary>
        /// comment for comment if it exists
        /// is Photogift for if it is a Photogift 
        /// </summary>
        public string Comment { get; private set; }

        public bool IsPhotoGift { get; private set; }
        public bool BeenPaid { get; private set; }
        public string PreRenderedFile { get; set; }
        public string KioskOrderId { get; set; }

        /// <summary>
        /// Built on first read and cached in _detailsConstant. Later changes to OrderDate,
        /// TransactionId, PreRenderedFile or KioskOrderId, which have public setters, do not show
        /// up in Details.
        /// </summary>
        private string DetailsConstant
        {
            get
            {
                if (_detailsConstant is null)
                {
                    var builder = new StringBuilder();

                    if (OrderDate.HasValue)
                    {
                        builder.AppendLine(OrderDate.Value.ToShortDateString() + " " +
                                           OrderDate.Value.ToShortTimeString());
                    }

                    if (UseBusinessName && !string.IsNullOrEmpty(BusinessName))
                        builder.AppendLine(BusinessName);

                    builder.AppendLine("Customer: " + Customer.CustomerName);

                    builder.AppendLine("Store: " + Store);
                    if (CurrentStore != null && !CurrentStore.Equals(Store))
                    {
                        builder.AppendLine("Current order store: " + CurrentStore);
                    }

                    if (BillingStore != null && !BillingStore.Equals(Store))
                    {
                        builder.AppendLine("Billing order store: " + BillingStore);
                    }

                    if (!string.IsNullOrWhiteSpace(TransactionId))
                        builder.AppendLine("Transaction: " + TransactionId);

                    // The source part, the optional order number and the paid state share one
                    // line, for example "Kiosk: K1; Order #55: Paid".
                    if (!string.IsNullOrWhiteSpace(_kioskId))
                        builder.Append("Kiosk: " + _kioskId);
                    else
                        builder.Append("Source: " + Channel);

                    if (!string.IsNullOrWhiteSpace(KioskOrderId))
                        builder.Append("; Order #" + KioskOrderId);

                    builder.AppendLine(BeenPaid ? ": Paid" : ": Not Paid");

                    if (!string.IsNullOrWhiteSpace(PreRenderedFile))
                        builder.AppendLine("Prerendered file " + PreRenderedFile);

                    if (_customCheckoutFields != null)
                    {
                        foreach (var element in _customCheckoutFields)
                        {
                            // Ends each line with "\n" rather than AppendLine, so these lines may
                            // use a different line break than the lines above them.
                            builder.Append(" " + element.Key + ": " + element.Value + "\n");
                        }
                    }
                    _detailsConstant = builder.ToString();
                }

                return _detailsConstant;
            }
        }

        private string _detailsConstant;

        /// <summary>
        /// Rebuilt on every read from the cached header and the current flags. The header always
        /// ends in a line break and AppendLine adds one more, so an empty line separates the header
        /// from the status lines.
        /// </summary>
        public string Details
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(DetailsConstant);

                // OrderError returns only the reload message and drops the header built above it.
                if ((OrderStatus & OrderChannelStatus.OrderError) == OrderChannelStatus.OrderError)
                    return "   This order could not be loaded. Right-click and select Reload";

                // This is an exact comparison, so Ready combined with any other flag, such as
                // Instant, goes to the final branch instead.
                if (OrderStatus == OrderChannelStatus.Ready)
                {
                    if (IsPrinted)
                        builder.AppendLine("   This order has been printed.");
                    else
                        builder.AppendLine("   This order can be printed.");
                }
                else if (OrderStatus.HasFlag(OrderChannelStatus.NotFulfilled))
                {
                    builder.AppendLine("   This order is not fulfilled at this lab.");
                }
                else
                {
                    // Unlike Brush, this branch lists every flag that is set, one line each, so
                    // several messages can appear together.
                    if ((OrderStatus & OrderChannelStatus.NoChannel) == OrderChannelStatus.NoChannel)
                        builder.AppendLine("   This order needs a channel assigned.");
                    if ((OrderStatus & OrderChannelStatus.Printing) == OrderChannelStatus.Printing)
                        builder.AppendLine("   This order is currently being printed.");
                    if ((OrderStatus & OrderChannelStatus.AwaitingPrinting) == OrderChannelStatus.AwaitingPrinting)
                        builder.AppendLine("   This order will be printed.");
                    if ((OrderStatus & OrderChannelStatus.NoJob) == OrderChannelStatus.NoJob)
                        builder.AppendLine("   This order has no prints. ");
                    if ((OrderStatus & OrderChannelStatus.JobError) == OrderChannelStatus.JobError)
                        builder.AppendLine("   This order has problems!");
                    if ((OrderStatus & OrderChannelStatus.NotRendered) == OrderChannelStatus.NotRendered)
                        builder.AppendLine("   This order needs to be rendered.");
                    if ((OrderStatus & OrderChannelStatus.RenderingError) == OrderChannelStatus.RenderingError)
                        builder.AppendLine("   This order has a rendering error.");
                    if (OrderStatus.HasFlag(OrderChannelStatus.MissingImages))
                        builder.AppendLine("   This order has missing images!");
                    if (OrderStatus.HasFlag(OrderChannelStatus.IgnoredImages))
                        builder.AppendLine("   This order has missing images.");
                    if (OrderStatus.HasFlag(OrderChannelStatus.Instant))
                        builder.AppendLine("   This order has been printed on the kiosk.");
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// HasFlag is true only when all bits of status are set, and XOR then clears exactly those
        /// bits. A combined value that is only partly set is left as it is.
        /// </summary>
        public void RemoveStatusFlag(OrderChannelStatus status)
        {
            if (OrderStatus.HasFlag(status))
                OrderStatus ^= status;
        }

        /// <summary>
        /// Sets the bits unless every one of them is already present, so it never toggles a bit
        /// off.
        /// </summary>
        public void AddStatusFlag(OrderChannelStatus status)
        {
            if (!OrderStatus.HasFlag(status))
                OrderStatus |= status;
        }

        /// <summary>
        /// Stores the value in MeldaNiatatus. A changed value raises Brush and Details, the two
        /// views derived from it, but no event is raised for OrderStatus itself.
        /// </summary>
        public OrderChannelStatus OrderStatus
        {
            get => MeldaNiatatus.OrderStatus;
            set
            {
                // Returning early when the value is unchanged keeps flag helpers called with an
                // unchanged state from raising events.
                if (MeldaNiatatus.OrderStatus == value)
                    return;
                MeldaNiatatus.OrderStatus = value;
                NotifyPropertyChanged("Brush");
                NotifyPropertyChanged("Details");
            }
        }

        public bool IsSelected
        {
            get => MeldaNiatatus.IsSelected;
            set
            {
                if (MeldaNiatatus.IsSelected == value)
                    return;
                MeldaNiatatus.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private bool _isActive;
        /// <summary>
        /// Unlike the other state properties, this one is kept in a field on the order rather than
        /// in MeldaNiatatus.
        /// </summary>
        public bool isActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                NotifyPropertyChanged(nameof(isActive));
            }
        }

        public bool IsPrinted
        {
            // The Instant flag counts as printed whatever MeldaNiatatus.IsPrinted holds, so setting
            // this to false does not make an instant order unprinted.
            get => OrderStatus.HasFlag(OrderChannelStatus.Instant) || MeldaNiatatus.IsPrinted;
            // Compares and stores only the MeldaNiatatus value. Adding or removing Instant changes
            // the getter's result without raising IsPrinted.
            set
            {
                if (MeldaNiatatus.IsPrinted == value)
                    return;
                MeldaNiatatus.IsPrinted = value;
                NotifyPropertyChanged("IsPrinted");
            }
        }

        /// <summary>
        /// The "originals" folder directly under Path. Path.Combine throws if Path is null.
        /// </summary>
        public string OriginalPath => System.IO.Path.Combine(Path, "originals");

        public ObservableCollection<RalrenoJob> JobsinOrder { get; }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The null-conditional call makes raising an event with no subscribers a no-op.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion
    }
}
