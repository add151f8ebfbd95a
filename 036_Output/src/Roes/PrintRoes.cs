using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMSqlite2020a;
using RoesBridgeOutput;
using RoesBridgeOutput.HttpPost;
using YamlParse;
using System.Linq;
using Customer = RoesBridgeOutput.Customer;

namespace Output.Roes
{
    /// <summary>
    /// Converts job images, builds an order from the order file and the stored settings, posts it
    /// to the ROES server and sets the job statuses from the reply.
    /// </summary>
    internal class PrintRoes
    {
        private readonly string _minilabName;
        private readonly string _orderPath;

        private readonly IImageProcessor _imageProcessor;
        private readonly IPrinterStatusManage _printerStatusManage;

        public PrintRoes(string minilabname, IPrinterStatusManage printerStatusManage, ProfileSettings profileSettings, string orderPath)
        {
            // Image processing uses the profile settings passed in here, so every job printed
            // through this instance shares them.
            _imageProcessor = new ImageProcessor(profileSettings, 0d);
            _printerStatusManage = printerStatusManage;
            _minilabName = minilabname;
            _orderPath = orderPath;
        }

        /// <summary>
        /// Every failure path sets the same status on all jobs and returns NonFatalError. Only a
        /// reply of exactly "success" marks them Printed.
        /// </summary>
        public async Task<SuccessStatus> PrintJobListAsync(List<RalrenoJob> jobs, string outFolder, string ipsTempFolder)
        {
            IRoesOrbData roesOrbData = new RoesOrbData();
            RoesSettings roesSettings;
            try
            {
                roesSettings = await roesOrbData.RoesOrbAllSettingsAsync(_minilabName);
            }
            catch (Exception ex)
            {
                _printerStatusManage.SetJobStatuses(jobs, "Data error", ex, _minilabName);
                MessageBox.Show("Data error", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return SuccessStatus.NonFatalError;
            }

            if (roesSettings.ImageLocal == null)
            {
                _printerStatusManage.SetJobStatuses(jobs, "Local image folder not set", SuccessStatus.NonFatalError, _minilabName);
                return SuccessStatus.NonFatalError;
            }

            if (!Directory.Exists(roesSettings.ImageLocal))
            {
                _printerStatusManage.SetJobStatuses(jobs, $"Missing local image folder: {roesSettings.ImageLocal}", SuccessStatus.NonFatalError, _minilabName);
                return SuccessStatus.NonFatalError;
            }

            // Test mode replaces the stored credentials, and the server URL when none is stored, so
            // an empty ServerUrl is checked only outside test mode.
            if (roesSettings.IsTest is true)
            {
                roesSettings.UserName = "test";
                roesSettings.ServerPassword = "test";
                roesSettings.LabId = "test";
                if (string.IsNullOrWhiteSpace(roesSettings.ServerUrl)) roesSettings.ServerUrl = "http://www.roesorb.com/OpenROESBridge/OpenROESBridgeServlet";
            }

            else if (string.IsNullOrWhiteSpace(roesSettings.ServerUrl))
            {
                _printerStatusManage.SetJobStatuses(jobs, "Missing server url", SuccessStatus.NonFatalError, _minilabName);
                return SuccessStatus.NonFatalError;
            }

            // get data from IPS yaml file
            RoesOrder roesOrder = await GetRoesSettingsAsync(_orderPath);
           
            // An empty temp folder setting falls back to the caller's folder. The XML file is
            // named after the order number, e.g. order 1042 gives "1042.xml".
            if (string.IsNullOrWhiteSpace(roesSettings.TempFolder))
            {
                roesSettings.TempFolder = ipsTempFolder;
            }

            var tempFile = Path.Combine(roesSettings.TempFolder, roesOrder.OrderNumber + ".xml");

            if (File.Exists(tempFile))
            {
                // If the old file cannot be removed after all retries, a "1" is appended, e.g.
                // "10421.xml".
                if (!DeleteFile(tempFile))
                {
                    tempFile = Path.Combine(roesSettings.TempFolder, roesOrder.OrderNumber + "1.xml");
                }
            }

            // customer
            var customer = AddCustomer(roesOrder.CustomerFirstName, roesOrder.CustomerLastName, roesOrder.CustomerEmail);
            // shipping address
            var shippingAddress = AddShippingAddress(
                roesOrder.CustomerShippingFirstName, roesOrder.CustomerShippingLastName, roesOrder.CustomerAddress1, roesOrder.CustomerAddress2,
                roesOrder.CustomerBillingCity, roesOrder.CustomerState, roesOrder.CustomerPostalCode, roesOrder.CustomerPhone);

            var imageList = new List<Image>();
            int imageId = 0;
            var itemlist = new List<Item>();
            int itemlistId = 0;

            foreach (var j in jobs)
            {
                foreach (var jobImage in j.Imagelist)
                {
                    if (jobImage.ImageFormat == OMInterfaces.Enums.FileFormat.Image && !jobImage.Ignore)
                    {

                        // Processed images are written into the local image folder under their
                        // short names, with the first free number added to a name already taken.
                        var filename = FileHelper.GetUniqueFile(Path.Combine(roesSettings.ImageLocal, jobImage.Filenameshort));

                        FileData roesImageToCopy = _imageProcessor.ProcessImage(jobImage.ImageFilename, filename, jobImage.AdjustValues);

                        string uri;
                        if (string.IsNullOrWhiteSpace(roesSettings.ImageUrl))
                        {
                            uri = roesImageToCopy.Filename;
                        }
                        else
                        {
                            uri = new Uri(new Uri(roesSettings.ImageUrl), Path.GetFileName(roesImageToCopy.Filename)).ToString();
                        }

                        imageList.Add(
                            AddImage(++imageId,
                                uri,
                                roesSettings.ImageUser,
                                roesSettings.ImagePassword,
                                jobImage.Filenameshort,
                                new Size(roesImageToCopy.PixelWidth, roesImageToCopy.PixelHeight)));

                        var jobNodeList = new List<Node> { AddImageNode(imageId, imageId, NodeCrop.Uncropped, new Size(j.WidthIn, j.HeightIn)) };

                        // Unit price and line total are formatted with two decimals. A quantity of
                        // 3 at 0.5 gives "0.50" and "1.50".
                        itemlist.Add(
                            AddItem(++itemlistId,
                                jobImage.Quantity,
                                j.Name,
                                j.Name,
                                string.Format("{0:F2}", jobImage.UnitCost),
                                $"{jobImage.UnitCost * jobImage.Quantity:F2}",
                                new Size(j.WidthIn, j.HeightIn),
                                jobNodeList));
                    }
                }
            }

            // Every order carries one fixed "normal" turnaround option.
            var optionslist = new List<Option> { AddOption("normal", "Normal turnaround", "1.00", 1) };

            var totals = AddTotals($"{roesOrder.ShoppingCartSubTotal:F2}", "0", $"{roesOrder.ShippingPrice:F2}", $"{roesOrder.TotalTaxes:F2}", $"{roesOrder.ChargedPrice:F2}");
            string specialInstructions = null;
            var extrasDictionary = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(roesOrder.Comment))
            {
                specialInstructions = roesOrder.Comment;
                extrasDictionary.Add("comment", specialInstructions);
            }

            var xmlToSend = RoesBridge.Savexml(GetXml(roesSettings.UserName, roesSettings.ServerPassword, roesSettings.LabId, roesOrder.OrderNumber, customer, 
                $"{roesOrder.CustomerFirstName} {roesOrder.CustomerLastName}", roesOrder.ShippingMethod, shippingAddress, imageList, itemlist, optionslist, totals, specialInstructions,
                extrasDictionary), tempFile, extrasDictionary);

            var replyFromServer =
                new MyWebRequest(roesSettings.ServerUrl, "POST", xmlToSend, "application/octet-stream").GetResponse();

            var returned = RoesBridge.GetResponse(replyFromServer, out string errorMessage);

            if (returned == "success")
            {
                _printerStatusManage.SetJobStatuses(jobs, "Images copied to Roes server", SuccessStatus.Printed, _minilabName, outFolder);
                return SuccessStatus.Printed;
            }

            _printerStatusManage.SetJobStatuses(jobs, "Roes Error: " + errorMessage, SuccessStatus.NonFatalError, _minilabName);
            return SuccessStatus.NonFatalError;
        }

        private async Task<RoesOrder> GetRoesSettingsAsync(string orderFileName)
        {
            return await Parse.ReadRoesOrderAsync(orderFileName);
        }

        /// <summary>
        /// Retries a locked file every 2 s. Starting at 6, the count runs down to -1, giving 8
        /// attempts and 7 waits (14 s) before returning false.
        /// </summary>
        private static bool DeleteFile(string tempFile, int count = 6)
        {
            try
            {
                File.Delete(tempFile);
                return true;
            }
            catch (Exception)
            {
                if (count < 0) return false;
                Thread.Sleep(2000);
                return DeleteFile(tempFile, count: count-1);
            }
        }

        /// <summary>
        /// A null shipping method sends an empty method and an address holding only the customer's
        /// name, in place of the address built from the order file.
        /// </summary>
        private static Order GetXml(
            string orbId,
            string orbPassword,
            string labId,
            string orderNumber,
            Customer customer,
            string custNo,
            string shippingMethod,
            ShippingAddress shippingAddress,
            List<Image> images,
            List<Item> items,
            List<Option> options,
            Totals totals,
            string specialInstructions,
            Dictionary<string, string> extrasDictionary)
        {
            var order = new Order(orderNumber, custNo, labId, orbId, orbPassword);
            // customer
            order.Customer = customer;
            
            // shipping method
            if (shippingMethod != null)
            {
                order.Shippingmethod = shippingMethod;
                order.Shippingaddress = shippingAddress;
            }
            else
            {
                order.Shippingmethod = "";
                order.Shippingaddress = new ShippingAddress() { Firstname = customer.Firstname, Lastname = customer.Lastname };
            }

            order.Images.AddRange(images);
            order.Items.AddRange(items);
            order.Options.AddRange(options);

            order.Totals = totals;

            if (specialInstructions != null)
            {
                order.Specialinstructions = specialInstructions;
            }

            return order;
        }

        private static Customer AddCustomer(
           string firstName, string lastName, string email)
        {
            var customer = new Customer
            {
                Firstname = firstName,
                Lastname = lastName,
                Email = email,
            };

            return customer;
        }

        private static ShippingAddress AddShippingAddress(
            string firstName,
            string lastName,
            string address1,
            string address2,
            string city,
            string state,
            string zip,
            string phone)
        {
            var shippingAddress = new ShippingAddress
            {
                Firstname = firstName,
                Lastname = lastName,
                Address1 = address1,
            };

            if (address2 is not null)
            {
                shippingAddress.Address2 = address2;
            }
            
            shippingAddress.City = city;
            shippingAddress.State = state;
            shippingAddress.Zip = zip;
            shippingAddress.Phone = phone;

            return shippingAddress;
        }

        /// <summary>
        /// Size is the pixel count, not a dimension. 1200x1800 gives "2160000".
        /// </summary>
        private static Image AddImage(int id, string uri, string user,
            string password, string filename, Size size)
        {
            var image = new Image($"{id}", new Uri(uri))
            {
                Filename = filename,
                Urlun = user,
                Urlpw = password,
                // image values
                Size = $"{size.Height * size.Width}",
                Height = $"{size.Height}",
                Width = $"{size.Width}"
            };

            return image;
        }

        private static Item AddItem(int id, int qty, string templateId, string templateLabel, string price,
            string totalprice, Size templateSize, List<Node> nodes)
        {
            var item = new Item($"{id}", qty)
            {
                Price = price,
                Totalprice = totalprice,
            };

            item.ItemTemplate.Id = templateId;
            // Bounds are written as height before width, e.g. a 4x6 in template gives
            // "0.0,0.0,6,4".
            item.ItemTemplate.Bounds = $"0.0,0.0,{templateSize.Height},{ templateSize.Width}";
            item.ItemTemplate.Label = templateLabel;
            item.ItemTemplate.Layoutfile = "";

            foreach (var node in nodes)
            {
                item.ItemTemplate.Nodes.Add(node);
            }

            return item;
        }

        private static Node AddImageNode(int id, int imageId, NodeCrop crop, Size size)
        {
            var node = new Node
            {
                Id = $"{id}",
                NodeCrop = crop,
                NodeInput = NodeInput.Image,
                Bounds = $"0.0,0.0,{size.Height},{size.Width}",
                Rotation = "0",
                NodeImage =
                {
                    Id = $"{imageId}",
                    Crop = "0,0,1,1,0"
                }
            };

            return node;
        }

        private static Option AddOption(string id, string label, string price, int qty)
        {
            var option = new Option(id, label)
            {
                Price = price,
                Quantity = $"{qty}"
            };

            return option;
        }

        private static Totals AddTotals(string producttotal, string orderoptionstotal, string shippingtotal, string taxTotal, string totalprice)
        {
            var totals = new Totals()
            {
                Producttotal = producttotal,
                Orderoptionstotal = orderoptionstotal,
                Shippingtotal = shippingtotal,
                Taxtotal = taxTotal,
                Totalprice = totalprice
            };

            return totals;
        }
    }
}
