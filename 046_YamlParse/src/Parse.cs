/*
 * Builds order models from order folders whose YAML files ParseLines has turned into nested
 * dictionaries keyed by strings such as ":customer" or ":all_stores". The customer, store,
 * fulfiller, photo and print-format sections are each wrapped in a model, and these feed either a
 * RalrenoOrder (through the synchronous GetRalrenoOrder core) or a RoesOrder (through GetRoesAsync
 * with its retry count). metadata/metadata.yml supplies the business name. Marker files under
 * metadata report rendering state. Smaller helpers clean folder and file names, read page numbers
 * from file names and test whether a file's date lies after a given moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MeldaNia;

namespace YamlParse
{
    public static class Parse
    {
        /// <summary>
        /// Holds every character that is invalid in either a file name or a path; ParseFolderName
        /// strips each occurrence of each one.
        /// </summary>
        private static string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        /// <summary>
        /// GetMetadata cuts longer business names down to this many characters.
        /// </summary>
        private const int BusinessNameMaxLength = 200;

        /// <summary>
        /// Returns null when order.yml yields no dictionary. Failures inside the synchronous core
        /// come back wrapped as "Cannot compile order" with the original as inner exception, while
        /// failures while reading the file are not wrapped here.
        /// </summary>
        public static async Task<RalrenoOrder> GetRalrenoOrder(string orderFolder, string businessName)
        {
            var deserialize = await ParseLines.GetDictionaryAsync(Path.Combine(orderFolder, "order.yml"));
            if (deserialize == null)
            {
                return null;
            }

            try
            {
                return GetRalrenoOrder(deserialize, orderFolder, businessName);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot compile order", e);
            }
        }

        /// <summary>
        /// With no metadata file the result has result false and an empty business name; otherwise
        /// GetMetadata fills it and sets result true.
        /// </summary>
        public static async Task<BusinessOptions> GetBusinessOptions(string orderFolder)
        {
            var metaFile = Path.Combine(orderFolder, "metadata", "metadata.yml");
            var result = new BusinessOptions();
            if(File.Exists(metaFile))
                result = await GetMetadata(metaFile);
            else
            {
                result.result = false;
                result.businessName = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Only the top level of the folder is searched, and the result is null when no order.yml
        /// is there.
        /// </summary>
        public static async Task<RoesOrder> ReadRoesOrderAsync(string orderFolder)
        {
            var orderYml = Directory
                .EnumerateFiles(orderFolder, "order.yml", SearchOption.TopDirectoryOnly)
                .FirstOrDefault();

            // Starts at 5, allowing up to five read attempts.
            return orderYml != null 
                ? await GetRoesAsync(orderYml, orderFolder, 5) 
                : null;
        }

        /// <summary>
        /// Reads the whole file and hands its lines to the list overload.
        /// </summary>
        public static List<string> SplitYml(string fileName)
        {
            var result = new List<string>();
            var lines = File.ReadAllLines(fileName);
            return SplitYml(lines);
        }

        /// <summary>
        /// Cuts the lines into chunks that each start at a line beginning with ':' and run up to
        /// the next such line. Lines before the first ':' line are dropped. For example, lines "x",
        /// ":a", "b", ":c" give two chunks, ":a" plus "b", and ":c", each line ended by a newline.
        /// </summary>
        public static List<string> SplitYml(IList<string> lines)
        {
            var result = new List<string>();
            StringBuilder builder = null;
            foreach (var l in lines)
            {
                if (l.StartsWith(":"))
                {
                    if (builder != null)
                        result.Add(builder.ToString());
                    builder = new StringBuilder();
                }

                // The builder stays null until the first ':' line, which is what discards the
                // leading lines.
                builder?.AppendLine(l);
            }

            if (builder != null)
                result.Add(builder.ToString());

            return result;
        }

        /// <summary>
        /// Creates a placeholder order for a folder that could not be read: the order id is the
        /// last path segment, the status text is "unknown", there are no jobs and the error text is
        /// passed in with otherwise empty fields.
        /// </summary>
        public static RalrenoOrder GetBlankOrder(string path, string error)
        {
            var orderId = Path.GetFileName(path) ?? "";
            var ralrenoJobs = new List<RalrenoJob>();

            var order = new RalrenoOrder(path, null, "", orderId, "unknown", ralrenoJobs, error,
                "", "", "", "", "", "", "", "", "", false, "", "", "", null, null, "", false, "");
            // The status flags are set after construction, so the order is reported as an
            // unprinted error.
            order.MeldaNiatatus.IsPrinted = false;
            order.MeldaNiatatus.OrderStatus  = OrderChannelStatus.Error;

            return order;
        }

        /// <summary>
        /// Takes the name and autoconfiguration_code entries from the ":account" section of the
        /// metadata file.
        /// </summary>
        private static async Task<BusinessOptions> GetMetadata(string metaFile)
        {
            var result = new BusinessOptions();
            var deserialize = await GetMetaDictionary(metaFile);
            var vals = GetValues.SubValues(deserialize, ":account");

            result.businessName = GetValues.GetValueString(vals, "name");
            result.autoconfigurationCode = GetValues.GetValueString(vals, "autoconfiguration_code");

            // A missing name becomes empty, and a name over 200 characters keeps only its first
            // 200.
            if (result.businessName == null)
                result.businessName = string.Empty;
            else if(result.businessName.Length>BusinessNameMaxLength)
                result.businessName = result.businessName.Substring(0,BusinessNameMaxLength);
            
            result.result = true;
            return result;
        }

        /// <summary>
        /// A read failure recurses with count-1, so up to count attempts are made before null is
        /// returned.
        /// </summary>
        private static async Task<RoesOrder> GetRoesAsync(string orderYml, string orderFolder, int count = 5)
        {
            // Ends the recursion. Starting from 5, reads are tried with counts 5, 4, 3, 2 and 1,
            // and the call with 0 returns null.
            if (count <= 0)
                return null;
            var result = new RoesOrder();
            Dictionary<object, object> deserialize;
            try
            {
                deserialize = await ParseLines.GetDictionaryAsync(orderYml);
            }
            catch (Exception)
            {
                // Only a failed read is retried, immediately and with no delay; exceptions while
                // mapping the sections below go to the caller.
                return await GetRoesAsync(orderYml,orderFolder,count-1);
            }

            // Only the first name, last name and comment pass through DecodeFromUtf8; the other
            // customer fields are copied as they are.
            var customer = GetCustomer(deserialize);
            result.CustomerFirstName = customer.FirstName.DecodeFromUtf8();
            result.CustomerLastName = customer.LastName.DecodeFromUtf8();
            result.CustomerAddress1 = customer.Address1;
            result.CustomerAddress2 = customer.Address2;
            result.CustomerBillingCity = customer.BillingCity;
            result.CustomerEmail = customer.Email;
            result.CustomerPhone = customer.Phone;
            result.CustomerPostalCode = customer.PostalCode;
            result.CustomerState = customer.State;
            result.CustomerShippingFirstName = customer.ShippingFirstName;
            result.CustomerShippingLastName = customer.ShippingLastName;
            
            var root = new Root(deserialize);
            result.ChargedPrice = root.ChargedPrice;
            result.OrderNumber = root.OrderNumber;
            result.Comment = root.Comment.DecodeFromUtf8();
            result.TotalTaxes = root.TotalTaxes;
            result.ShoppingCartSubTotal = root.SubTotal;

            var shipping = GetShipping(deserialize);
            result.ShippingPrice = shipping.Price;
            result.ShippingMethod = shipping.Method;

            return result;
        }

        private static async Task<Dictionary<object, object>> GetMetaDictionary(string metaFile)
        {
            return await ParseLines.GetDictionaryAsync(metaFile);
        }

        /// <summary>
        /// Synchronous core of GetRalrenoOrder. Photo gift orders take precedence. Only when there
        /// are none are jobs built from print formats and photos.
        /// </summary>
        private static RalrenoOrder GetRalrenoOrder(Dictionary<object, object> deserialize, string orderPath, string businessName)
        {
            var customer = GetCustomer(deserialize);
            var firstName = customer.FirstName.DecodeFromUtf8();
            var lastName = customer.LastName.DecodeFromUtf8();
            var address = customer.Address;
            var email = customer.Email;
            var phone = customer.Phone;
            var company = customer.Company;

            // The raw ":printing_order_options" list is wrapped, and only its dictionary form goes
            // into the order.
            var printingOrderOptionsLst = GetPrintingOrderOptions(deserialize);
            var printingOrderOptions = new PrintingOrderOptions(printingOrderOptionsLst);

            var printingOrderOptionsLstDic = printingOrderOptions.GetPrintingOrderOptions;

            // The store name comes from the ":name" entry of the ":store" section, apart from the
            // ":all_stores" list read on the next line.
            var storeName = GetValues.GetSubValue(deserialize, ":store", ":name");
            var stores = GetStores(deserialize);

            var root = new Root(deserialize);
            var orderId = root.OrderNumber;
            var orderStatus = root.OrderStatus;
            var comment = root.Comment.DecodeFromUtf8();
            var transactionId = root.TransactionId;
            var beenPaid = root.BeenPaid;
            var orderDateTime = root.DateTime;

            var sourceChannelName = GetShoppingCart(deserialize).Channel;
            var orderId1 = GetValues.GetSubValue(deserialize, ":additional_info", ":orderid");
            var kioskId = GetValues.GetSubValue(deserialize, ":additional_info", ":kioskid");

            // The Fulfiller reads the whole dictionary. Its IsNormal flag decides in GetPhotoJobs
            // whether a store is looked up by id or resolved through GetFulfiller.
            var fullFulfiller = new Fulfiller(deserialize);
            var isNormalFullfillment = fullFulfiller.IsNormal;

            var fulfillers = fullFulfiller.IsMultiple ? fullFulfiller.Fulfillers : null;

            var currentStoreId = fullFulfiller.CurrentStore;

            // The prerendered file name, when present, goes both into photo gift jobs and into the
            // order itself.
            var prerendered = GetPreRenderedFile(deserialize);
            string pdf = null;
            if (prerendered != null)
                pdf = prerendered.FileName;

            var photoGiftOrders = GetPhotoGiftOrders(deserialize);
            var jobList = new List<RalrenoJob>();
            var shipTheFileDirectly = false;


            try
            {
                // A null or empty photo gift list sends control to the print-format branch.
                if (photoGiftOrders != null && photoGiftOrders.Any())
                {
                    //setup photo gift jobs
                    var jobImages = new GetJobImages(orderPath, false);
                    // Jobs from every photo gift order are collected.
                    foreach (var pg in photoGiftOrders)
                    {
                        jobList.AddRange(jobImages.GetPhotoGiftJobs(pg, isNormalFullfillment, currentStoreId, stores, pdf));
                    }

                    // Only orders built from photo gifts are flagged to ship the file directly.
                    shipTheFileDirectly = true;
                }
                else
                {
                    List<Photo> photoList;
                    List<PrintFormat> printFormats;
                    try
                    {
                        // Failures here are wrapped as "Failed to get photos", then wrapped again
                        // by the outer catch and by the async caller, so three layers surround the
                        // original exception.
                        printFormats = GetPrintFormats(deserialize);
                        photoList = GetPhotos(deserialize);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to get photos", e);
                    }

                    if (photoList == null && printFormats == null)
                    {
                        throw new Exception("Invalid job definition");
                    }

                    // With no print formats the job list stays empty and the order is built with
                    // no jobs.
                    if (printFormats != null && printFormats.Any())
                    {
                        jobList = GetPhotoJobs(orderPath, photoList, printFormats, null,
                            stores, isNormalFullfillment, currentStoreId);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed getting jobs", e);
            }
            
            string currentStore = null;
            string billingStore = null;

            // Store names are resolved only when ":all_stores" is present, otherwise both stay
            // null. The first job's FulfillerId is used, which is null when there are no jobs.
            if (stores != null && stores.Any())
            {
                var x = GetStores(stores, jobList.FirstOrDefault()?.FulfillerId, fullFulfiller);
                if (x.currentStore != null)
                {
                    currentStore = x.currentStore;
                }


                if (x.billingStore != null)
                {
                    billingStore = x.billingStore;
                }
            }

            // Every order gets an empty tag dictionary here.
            var jobTags = new Dictionary<string, string>();

            var order = new RalrenoOrder(orderPath,
                orderDateTime, businessName,
                orderId, orderStatus, jobList, firstName, lastName, company, address, email, phone, storeName,
                currentStore, billingStore,
                comment, shipTheFileDirectly, sourceChannelName, orderId1, kioskId, jobTags,
                printingOrderOptionsLstDic,
                transactionId, beenPaid, pdf);

            return order;
        }

        /// <summary>
        /// For ":normal" fulfilment, current and billing store are both the name of the store whose
        /// Id matches the fulfilment id, or "unknown". Otherwise the current and billing ids of the
        /// fulfiller are looked up separately, and a missing match gives "currentStore?" or
        /// "billingStore?".
        /// </summary>
        private static (string currentStore, string billingStore) GetStores(IList<Store> stores, string fullfillmentStoreId, Fulfiller fullFulfiller)
        {
            if (fullFulfiller.OrderFulfillment == ":normal")
            {
                var sn = stores.FirstOrDefault(p => p.Id == fullfillmentStoreId)?.Name ?? "unknown";
                return (sn, sn);
            }

            var cs = stores.FirstOrDefault(p => p.Id == fullFulfiller.CurrentStore)?.Name;
            var bs = stores.FirstOrDefault(p => p.Id == fullFulfiller.BillingStore)?.Name;


            cs = cs ?? "currentStore?";
            bs = bs ?? "billingStore?";

            return (cs, bs);
        }

        /// <summary>
        /// With no store list the fulfilment type itself is returned as the store and counted as
        /// ours. Otherwise the name of the store with the matching id is used, or the type when
        /// that name is missing or blank. The job counts as another store's only when a current
        /// store is given and differs from the fulfilment id. For example, current "7" and
        /// fulfilment "9" gives false, while a null current store gives true.
        /// </summary>
        public static (string fulfillmentStore, bool isOurStore) GetFulfiller(string fulfillmentType, string currentStore, string fulfillmentStoreId, IList<Store> allStores)
        {
            if (allStores == null || !allStores.Any())
                return (fulfillmentType, true);

            var fulfillmentStore = allStores.FirstOrDefault(p => p.Id == fulfillmentStoreId)?.Name;
            if (string.IsNullOrWhiteSpace(fulfillmentStore))
                fulfillmentStore = fulfillmentType;

            if (!string.IsNullOrWhiteSpace(currentStore) && fulfillmentStoreId != currentStore)
            {
                return (fulfillmentStore, false);
            }

            return (fulfillmentStore, true);
        }

        /// <summary>
        /// Adds PageMissing only when the job is not outsourced, rendering has finished and the
        /// counts differ. For example, 3 valid images for 4 pages marks the job, while 4 for 4
        /// leaves it unchanged. Flags already set are kept because of the OR.
        /// </summary>
        internal static OrderChannelStatus GetOrderChannelStatus(OrderChannelStatus jobStatus, int validImageCount,
            int pagecount, bool isrenderingComplete)
        {
            if (!jobStatus.HasFlag(OrderChannelStatus.OutsourcedToOtherStore) && isrenderingComplete &&
                validImageCount != pagecount)
            {
                jobStatus |= OrderChannelStatus.PageMissing;
            }

            return jobStatus;
        }

        
        /// <summary>
        /// Returns null for blank input. Otherwise every invalid character is removed before
        /// trimming, so "  a/b " becomes "ab".
        /// </summary>
        public static string ParseFolderName(string inp)
        {
            if (string.IsNullOrWhiteSpace(inp))
                return null;
            foreach (var c in invalid)
            {
                inp = inp.Replace(c.ToString(), "");
            }

            inp = inp.Trim();
            return inp;
        }

        /// <summary>
        /// Rendering counts as complete when the marker file exists; its contents are not read.
        /// </summary>
        public static bool IsRenderingComplete(string path)
        {
            var file = new FileInfo(Path.Combine(path, "metadata", "rendering_complete"));
            return file.Exists;
        }
        
        /// <summary>
        /// Reports an error in the same way, from the existence of a separate marker file.
        /// </summary>
        public static bool IsRenderingError(string path)
        {
            var file = new FileInfo(Path.Combine(path, "metadata", "rendering_error"));
            return file.Exists;
        }

        /// <summary>
        /// Each of these helpers wraps one named section of the order dictionary in its model type.
        /// </summary>
        private static Customer GetCustomer(Dictionary<object, object> deserialize)
        {
            var dic = GetValues.SubValues(deserialize, ":customer");
            var result = new Customer(dic);
            return result;
        }

        private static Shipping GetShipping(Dictionary<object, object> deserialize)
        {
            var shippingDic = GetValues.SubValues(deserialize, ":shipping");
            var result = new Shipping(shippingDic);
            return result;
        }

        private static ShoppingCart GetShoppingCart(Dictionary<object, object> deserialize)
        {
            var dic = GetValues.SubValues(deserialize, ":shopping_cart");
            var cart = new ShoppingCart(dic);
            return cart;
        }

        /// <summary>
        /// A missing list and an empty list both give null, so the caller's check covers both. An
        /// element that is not a dictionary makes the cast throw.
        /// </summary>
        private static List<PhotoGiftOrder> GetPhotoGiftOrders(Dictionary<object, object> deserialize)
        {
            var vals = GetValues.SubValuesList(deserialize, ":photo_gift_orders");
            if (vals == null || !vals.Any())
                return null;
            var result = vals.Cast<Dictionary<object, object>>().Select(photoGift => new PhotoGiftOrder(photoGift));
            return result.ToList();
        }

        /// <summary>
        /// Strips "Page " from the file name without its extension and parses what is left.
        /// "/x/Page 12.jpg" gives 12, while "cover.jpg" fails to parse and gives 0.
        /// </summary>
        internal static int GetPageNumber(string fileNamePath)
        {
            int.TryParse(Path.GetFileNameWithoutExtension(fileNamePath).Replace("Page ", ""), out var pageNumber);

            return pageNumber;
        }

        private static List<object> GetPrintingOrderOptions(Dictionary<object, object> deserialize)
        {
            return GetValues.SubValuesList(deserialize, ":printing_order_options");
        }

        /// <summary>
        /// Returns null when the section is missing, unlike an empty list. Each element must be a
        /// dictionary or the foreach cast throws.
        /// </summary>
        private static List<PrintFormat> GetPrintFormats(Dictionary<object, object> deserialize)
        {
            var result = new List<PrintFormat>();
            var pFormats = GetValues.SubValuesList(deserialize, ":print_formats");

            if (pFormats == null) return null;

            foreach (Dictionary<object, object> pf in pFormats)
            {
                var af = new PrintFormat(pf);
                result.Add(af);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list, never null, when the section is missing.
        /// </summary>
        private static List<Photo> GetPhotos(Dictionary<object, object> deserialize)
        {
            var result = new List<Photo>();
            var vals = GetValues.SubValuesList(deserialize, ":photos");
            if (vals == null)
                return result;
            result.AddRange(vals.Select(photo => new Photo((Dictionary<object, object>) photo)).AsParallel());
            return result;
        }

        /// <summary>
        /// Returns null when the order has no ":prerendered_file" section.
        /// </summary>
        private static PreRenderedFile GetPreRenderedFile(Dictionary<object, object> deserialize)
        {
            var prerendered = GetValues.SubValues(deserialize, ":prerendered_file");
            if (prerendered == null)
                return null;
            return new PreRenderedFile(prerendered);
        }

        /// <summary>
        /// Gathers the prints of all photos and groups them by text, fulfilment type and fulfilment
        /// store id. For each group it works out a store name and a status, then makes one job per
        /// print width and height, so one group can give several jobs that share that status.
        /// </summary>
        private static List<RalrenoJob> GetPhotoJobs(string orderPath, List<Photo> photoList,
            List<PrintFormat> printFormats, List<(string, string)> specs, List<Store> allStores,
            bool isNormalFullfillment, string currentStoreId)
        {
            var jobList = new List<RalrenoJob>();
            var prints = new List<Print>();

            foreach (var photo in photoList)
            {
                prints.AddRange(photo.Prints);
            }

            var grouping =
                prints.GroupBy(p => (p.Text, p.FullfillmentType, p.FullfillmentStoreId));
            var jobImages = new GetJobImages(orderPath, true);
            foreach (var printGroup in grouping)
            {
                var jobStatus = OrderChannelStatus.Ok;
                var storeName = string.Empty;

                var fullfillmentStoreId = printGroup.Key.FullfillmentStoreId;
                // The non-normal path can mark the whole group as outsourced. The normal path only
                // looks up a name, which stays null when no store id matches.
                if (!isNormalFullfillment)
                {
                    var x = GetFulfiller(printGroup.Key.FullfillmentType,
                        currentStoreId, fullfillmentStoreId, allStores);
                    storeName = x.fulfillmentStore;
                    if (!x.isOurStore)
                    {
                        jobStatus = OrderChannelStatus.OutsourcedToOtherStore;
                    }
                }
                else
                {
                    if (allStores != null)
                    {
                        storeName = allStores.FirstOrDefault(p => p.Id == fullfillmentStoreId)?.Name;
                    }
                }
                
                
                // This list lines up index by index with the group's prints, and the size grouping
                // below pairs them again by position.
                var photosInThisGroup = new List<JobImage>();
                foreach (var print in printGroup.ToList())
                {
                    var jobImage = GetJobImage(print.Photo, print.Quantity);
                    photosInThisGroup.Add(jobImage);
                    // A print whose format id matches no format leaves the status unchanged.
                    var printFormat = printFormats.FirstOrDefault(p => p.Id == print.PrintFormatId);
                    if (printFormat != null)
                    {
                        // An instant-print format replaces the whole status, clearing PageMissing
                        // or OutsourcedToOtherStore set earlier in this group.
                        if (printFormat.InstantPrint)
                        {
                            jobStatus = OrderChannelStatus.InstantPrint;
                        }
                        else
                        {
                            // The print file is checked only for groups served by this store, and
                            // an exception during the check counts as a missing file.
                            if (!jobStatus.HasFlag(OrderChannelStatus.OutsourcedToOtherStore))
                            {
                                bool fileExists;
                                try
                                {
                                    fileExists = jobImages.GetOrderPrintFilename(printFormat.Name, jobImage,
                                             print.Quantity);
                                }
                                catch (Exception)
                                {
                                    fileExists = false;
                                }

                                if (!fileExists)
                                {
                                    jobStatus |= OrderChannelStatus.PageMissing;
                                }
                            }
                        }
                    }
                }

                // Each size in a group gets only its own photos and quantity.
                var sizes = printGroup.Select((p, i) => (print: p, image: photosInThisGroup[i]))
                    .GroupBy(p => (p.print.PrintWidth, p.print.PrintHeight));
                // The quantity of each job is the sum over its size's images; two prints of the
                // same size with quantities 2 and 3 give 5.
                foreach (var printSize in sizes)
                {
                    var ralrenoJob = new RalrenoJob(jobStatus, storeName,
                        printGroup.Key.FullfillmentStoreId, printGroup.Key.Text, printSize.Select(p => p.image).ToList(),
                        printSize.Sum(p => ((OMPrintInterfaces.Order.Print) p.image).Quantity), 0,
                        false, specs, printSize.Key.PrintWidth, printSize.Key.PrintHeight);
                    jobList.Add(ralrenoJob);
                }
            }

            return jobList;
        }

        /// <summary>
        /// Sets the quantity through the Print interface and reduces the photo file name to its
        /// last segment. Transformations are set only when a colorize value exists.
        /// </summary>
        private static JobImage GetJobImage(Photo photo, int qty)
        {
            var jobImage = new JobImage();
            ((OMPrintInterfaces.Order.Print) jobImage).Quantity = qty;
            jobImage.PhotoFilename = ParseFilename(photo.Filename);
            if (photo.transformation != null && photo.transformation.colorize != null)
                jobImage.Transformations = photo.transformation.colorize.ToString();
            return jobImage;
        }

        /// <summary>
        /// Keeps the text after the last character that is invalid in a file name, so
        /// "orders/12/img.jpg" becomes "img.jpg". With no such character, LastIndexOfAny gives -1
        /// and the whole trimmed string is kept. Blank input gives null.
        /// </summary>
        private static string ParseFilename(string inp)
        {
            if (string.IsNullOrWhiteSpace(inp))
                return null;
            inp = inp.Trim();
            var invalidChars = Path.GetInvalidFileNameChars();

            var lstIndex = inp.LastIndexOfAny(invalidChars) + 1;
            var end = inp.Length;
            var res = inp.Substring(lstIndex, end - lstIndex);
            return res.Trim();
        }

        /// <summary>
        /// Pairs ';'-separated names with values by position. Blank names are skipped without using
        /// up a value, and pairing stops when the values run out, so "a;;b" with "1;2" gives a=1
        /// and b=2. A repeated name makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, string> GetSpecValues(string spec_names, string spec_values)
        {
            var result = new Dictionary<string, string>();

            var names = spec_names.Split(';');
            var values = spec_values.Split(';');

            var nameCounter = 0;

            foreach (var n in names)
            {
                if (string.IsNullOrWhiteSpace(n)) continue;

                if (nameCounter >= values.Length)
                    break;

                result.Add(n, values[nameCounter]);

                nameCounter++;
            }

            return result;
        }

        /// <summary>
        /// Returns null when ":all_stores" is missing. Each entry must be a dictionary to become a
        /// Store.
        /// </summary>
        private static List<Store> GetStores(Dictionary<object, object> deserialize)
        {
            var result = new List<Store>();
            var vals = GetValues.SubValuesList(deserialize, ":all_stores");
            if (vals == null)
                return null;
            foreach (var store in vals)
            {
                var st = new Store((Dictionary<object, object>) store);
                result.Add(st);
            }

            return result;
        }
        

        
        /// <summary>
        /// Uses the first lines that contain ":year:", ":month:" and ":day:", and returns false
        /// when any of them is missing. The date is built at midnight, so it must be strictly later
        /// than dateTime, and a dateTime later on that same day gives false. A part that GetInt
        /// cannot read becomes -1 and makes the DateTime constructor throw.
        /// </summary>
        public static bool IsDate(IList<string> lines, DateTime dateTime)
        {
            var year = lines.FirstOrDefault(p => p.Contains(":year:"));
            if (year == null)
                return false;
            var month = lines.FirstOrDefault(p => p.Contains(":month:"));
            if (month == null)
                return false;
            var day = lines.FirstOrDefault(p => p.Contains(":day:"));
            if (day == null)
                return false;
            var y = GetInt(year);
            var m = GetInt(month);
            var d = GetInt(day);
            var checkDate = new DateTime(y, m, d);
            if (checkDate > dateTime)
                return true;
            return false;
        }

        /// <summary>
        /// Parses the text after the last colon with its quotes turned into spaces, which
        /// int.TryParse ignores at either end: ':day: "7"' gives 7. A missing colon or unparsable
        /// text gives -1.
        /// </summary>
        private static int GetInt(string s)
        {
            var lastindexof = s.LastIndexOf(":");
            if (lastindexof < 0)
                return -1;
            if (int.TryParse(s.Substring(lastindexof + 1).Replace('\"', ' '), out var value))
            {
                return value;
            }

            return -1;
        }
    }
}
