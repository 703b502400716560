/*
 * Converts device records to and from a semicolon-separated file with thirteen fixed columns.
 * ImportFromCsv parses each row into a CommonData with network cards and products and wraps the
 * list in WizardData. ExportToCsv writes the header and one row per record, and reads live GbE
 * addresses for online XT devices. Both run their work synchronously on the dispatcher given to
 * the constructor. They catch exceptions raised inside that work and report them through the out
 * message. The helpers come in pairs so exported device type names, address triples and
 * type#version application lists parse back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Lib.Base;
using Microsoft.VisualBasic.FileIO;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;

namespace Truck.Model.Configuration
{
    public class CsvHelper
    {
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Column order used by both directions: type at index 0, facility name at 1, serial at 2,
        /// three address/mask/gateway triples at 3 to 11 and applications at 12. Exported rows must
        /// produce the same thirteen fields.
        /// </summary>
        private static readonly string[] CsvHeader =
        {
            "Device Type",
            "Facility Name",
            "Serial Number",
            "IP Address 1",
            "Subnet Mask 1",
            "Default Gateway 1",
            "IP Address 2",
            "Subnet Mask 2",
            "Default Gateway 2",
            "IP Address 3",
            "Subnet Mask 3",
            "Default Gateway 3",
            "Applications"
        };

        /// <summary>
        /// Must equal the family string CommonData tests to recognise Mini PC devices.
        /// </summary>
        private const string MpcDeviceFamily = "Mini PC";
        private const string CsvSeparator = ";";
        private const string ApplicationsSeparator = "|";

        public CsvHelper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Invoke blocks until the delegate ends, so resultMessage is set before it is read below.
        /// Any exception stops the whole import, and the method then returns null with the error
        /// text in message, even if some rows were already parsed.
        /// </summary>
        public WizardData ImportFromCsv(string fileName, out string message)
        {
            var commonDatas = new SyncListTruck<CommonData>();
            var resultMessage = string.Empty;

            _dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    using (var parser = new TextFieldParser(fileName))
                    {
                        parser.Delimiters = new[] { CsvSeparator };
                        while (!parser.EndOfData)
                        {
                            var datas = parser.ReadFields();

                            if (datas == null || datas.Length == 0) continue;
                            if (IsEmptyRow(datas)) continue;
                            // A row counts as a header when its first field equals any header
                            // label, not only "Device Type".
                            if (CsvHeader.Any(h => h.Equals(datas[0]))) continue;

                            var customDeviceType = ExtractCustomDeviceType(datas[0]);
                            // GetNetworkInterfaces reads fields 3 to 11 and the initializer reads
                            // field 12, so a row with fewer than 13 fields throws and fails the
                            // import.
                            var networkInterfaces = GetNetworkInterfaces(customDeviceType, datas);

                            // Non-MPC rows get an empty family rather than null, so CommonData's
                            // Mini PC check never calls Equals on null. The card list is never
                            // empty, so SourceNicDto is its first entry.
                            commonDatas.Add(new CommonData
                            {
                                DeviceType = GetDeviceType(customDeviceType),
                                DeviceFamily = customDeviceType == DeviceType.MPC ? MpcDeviceFamily : string.Empty,
                                CustomDeviceType = ExtractCustomDeviceType(datas[0]),
                                HostName = datas[1],
                                SerialNumber = datas[2],
                                HostNicDtos = networkInterfaces,
                                SourceNicDto = networkInterfaces.Count > 0 ? networkInterfaces[0] : new HostNicDto(),
                                Products = GetApplications(customDeviceType, datas[12]),
                                DeviceGuid = Guid.NewGuid().ToString(),
                                IsLoadConfigData = true,
                                DeviceSourceType = DeviceSourceType.Manual
                            });
                        }
                    }
                }
                catch (IOException e)
                {
                    resultMessage = string.Format("An error occured during the reading of the file '{0}' : {1}", fileName, e.Message);
                }
                catch (Exception ex)
                {
                    resultMessage = string.Format("An error occured during the importation of the configuration file '{0}' : {1}", fileName, ex.Message);
                    Logger.Error("TruckManager.log", "Import configuration from csv error", ex);
                }
            }));

            // Lists every imported device plus one Xnet group holding only the XT devices. It is
            // built even after a failure but then discarded.
            var wizardData = new WizardData
            {
                DeviceSelectList = commonDatas
            };
            wizardData.XnetList.Add(new XnetModel
            {
                XnetName = "Xnet",
                XnetList = commonDatas.Where(c => c.CustomDeviceType == DeviceType.XT).ToList()
            });
            message = resultMessage;
            return string.IsNullOrWhiteSpace(message) ? wizardData : null;
        }

        private bool IsEmptyRow(string[] data)
        {
            return data.All(string.IsNullOrWhiteSpace);
        }

        private string GetDeviceType(DeviceType customDeviceType)
        {
            // Maps each group to the model string stored in DeviceType. Unlisted values get an
            // empty string.
            switch (customDeviceType)
            {
                case DeviceType.XT:
                    return "XT3-6U";
                case DeviceType.PC:
                    return "Windows PC";
                case DeviceType.TB:
                case DeviceType.MPC:
                    return "Android Device";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The checks are ordered, case-insensitive substring tests: XT wins over TB and TB over
        /// MPC. Any other text, empty included, becomes PC. Example: "mpc-01" upper-cases to
        /// "MPC-01", matches neither XT nor TB, and yields MPC. The names export writes map back to
        /// themselves.
        /// </summary>
        private static DeviceType ExtractCustomDeviceType(string deviceType)
        {
            if (deviceType.ToUpper().Contains("XT"))
            {
                return DeviceType.XT;
            }
            if (deviceType.ToUpper().Contains("TB"))
            {
                return DeviceType.TB;
            }
            if (deviceType.ToUpper().Contains("MPC"))
            {
                return DeviceType.MPC;
            }
            return DeviceType.PC;
        }

        /// <summary>
        /// Walks the triples at fields 3–5, 6–8 and 9–11. The two i++ in the body plus the loop
        /// increment move i by three per pass. A triple is skipped only when all three fields are
        /// blank; otherwise a card is added with any invalid value blanked. XT devices keep only
        /// the first non-blank triple. If nothing is added, one empty card is returned.
        /// </summary>
        private static SyncListTruck<HostNicDto> GetNetworkInterfaces(DeviceType customDeviceType, string[] datas)
        {
            var interfaces = new SyncListTruck<HostNicDto>();

            const string friendlyNameFormat = "Network Card {0}";
            const int networkBeginIndex = 3;

            for (var i = networkBeginIndex; i < 12; i++)
            {
                var ipAdress = datas[i++];
                var subnetMask = datas[i++];
                var defaultGateway = datas[i];

                if (!(string.IsNullOrWhiteSpace(ipAdress) && string.IsNullOrWhiteSpace(subnetMask) && string.IsNullOrWhiteSpace(defaultGateway)))
                {
                    interfaces.Add(new HostNicDto
                    {
                        FriendlyName = string.Format(friendlyNameFormat, i),
                        IPAddress = NetworkValidators.IsValidIpAddress(ipAdress, true) ? ipAdress : string.Empty,
                        SubNetMask = NetworkValidators.IsValidIpAddress(subnetMask, true) ? subnetMask : string.Empty,
                        DefaultGateway = NetworkValidators.IsValidIpAddress(defaultGateway, true) ? defaultGateway : string.Empty
                    });
                    if (customDeviceType == DeviceType.XT) break;
                }
            }

            if (interfaces.Count == 0)
            {
                interfaces.Add(new HostNicDto());
            }
            return interfaces;
        }

        /// <summary>
        /// XT devices ignore the applications column and get at most the product reported by
        /// FileUnity.ExistFileForImport. Other types split the column on | into type#version
        /// entries, keeping a version only when there is exactly one #. Example: "Player#2.1|
        /// |Recorder" gives Player 2.1 and Recorder with an empty version, and the blank entry is
        /// dropped.
        /// </summary>
        private static SyncListTruck<Product> GetApplications(DeviceType deviceType, string applicationsString)
        {
            var products = new SyncListTruck<Product>();

            if (deviceType == DeviceType.XT)
            {
                var result = FileUnity.ExistFileForImport("Multicam", "1.0.0.0");
                if (result.Item1)
                {
                    products.Add(new Product {ProductType = result.Item3, ProductVersion = result.Item2});
                }
                return products;
            }

            foreach (var productString in applicationsString.Split(ApplicationsSeparator.ToCharArray()).Where(application => !string.IsNullOrWhiteSpace(application)))
            {
                var splittedProduct = productString.Split('#');
                products.Add(new Product {ProductType = splittedProduct[0], ProductVersion = splittedProduct.Length == 2 ? splittedProduct[1] : string.Empty});
            }

            return products;
        }


        /// <summary>
        /// Builds every row before opening the file, so an exception while reading device data
        /// leaves an existing file untouched. The file is overwritten, not appended. Returns true
        /// with a success message, or false with the error text.
        /// </summary>
        public bool ExportToCsv(System.Collections.Generic.List<CommonData> commonDatas, string fileName, out string message)
        {
            var resultMessage = string.Empty;

            _dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    var devices = commonDatas.Select(c =>
                    {
                        c = c.ModifyData ?? c;
                        // Only PC rows carry applications, so TB and MPC rows lose theirs on an
                        // export and re-import.
                        var applications = c.CustomDeviceType == DeviceType.PC ? ExtractApplications(c.Products) : string.Empty;
                        var networkInterfaces = ExtractNetworkInterfaces(c.HostNicDtos);
                        // For an online XT whose first product has a plugin, cards 2 and 3 are
                        // read live from the plugin's gbe parameters, while card 1 still comes
                        // from HostNicDtos. Indexes 1 and 2 exist because ExtractNetworkInterfaces
                        // returns three entries.
                        if (c.CustomDeviceType == DeviceType.XT && c.IsOnline && c.Products.Count > 0 && c.Products[0].Plugin != null)
                        {
                            networkInterfaces[1] = ExtractGbeParameters(c.Products[0].Plugin.RemotePlugin, "/network/gbe/1/ipaddress", "/network/gbe/1/subnetmask");
                            networkInterfaces[2] = ExtractGbeParameters(c.Products[0].Plugin.RemotePlugin, "/network/gbe/2/ipaddress", "/network/gbe/2/subnetmask");
                        }

                        return new[]
                        {
                            c.CustomDeviceType.ToString(),
                            c.HostName,
                            c.SerialNumber,
                            networkInterfaces.Aggregate((f, s) => string.Format("{1}{0}{2}", CsvSeparator, f, s)),
                            applications
                        };
                    }).ToArray();

                    var csv = new StringBuilder();
                    csv.AppendLine(string.Join(CsvSeparator, CsvHeader));

                    foreach (var deviceStrings in devices)
                    {
                        csv.AppendLine(string.Join(CsvSeparator, deviceStrings));
                    }

                    using (var writer = new StreamWriter(fileName, false))
                    {
                        writer.Write(csv.ToString());
                    }
                }
                catch (IOException e)
                {
                    resultMessage = string.Format("An error occured during the creation of the file '{0}' : {1}", fileName, e.Message);
                }
                catch (Exception ex)
                {
                    resultMessage = string.Format("An error occured during the export of the configuration data : {0}", ex.Message);
                    Logger.Error("TruckManager.log", "Export configuration to csv error", ex);
                }
            }));

            if (string.IsNullOrWhiteSpace(resultMessage))
            {
                message = string.Format("Configuration export to the file '{0}' successful", fileName);
                return true;
            }
            message = resultMessage;
            return false;
        }

        private string ExtractGbeParameters(Host.RemotePlugin plugin, string gbeIpAddressParameter, string gbeSubnetMaskParameter)
        {
            // Returns "ip;mask;". The trailing separator leaves the gateway field empty, so the
            // card still spans three fields.
            return string.Format("{0}{1}{2}{1}", ConvertIp(plugin.GetParameterValue(gbeIpAddressParameter)), CsvSeparator,
                ConvertIp(plugin.GetParameterValue(gbeSubnetMaskParameter)));
        }

        private string ConvertIp(string ip)
        {
            // Takes the lowest byte of the integer from ToInt32 as the first octet. Example:
            // 0x0100A8C0 gives 192.168.0.1.
            return string.Format("{0}.{1}.{2}.{3}", ip.ToInt32() & 0xFF, (ip.ToInt32() >> 8) & 0xFF, (ip.ToInt32() >> 16) & 0xFF, (ip.ToInt32() >> 24) & 0xFF);
        }

        private static string ExtractApplications(System.Collections.Generic.List<Product> products)
        {
            if (products.Count == 0) return string.Empty;

            // Produces the type#version|type#version form that GetApplications parses. Example:
            // Player 2.1 and Recorder 1.0 give "Player#2.1|Recorder#1.0".
            return products.Select(product => string.Format("{0}#{1}", product.ProductType, product.ProductVersion)).Aggregate((f, s) => string.Format("{0}{1}{2}",
                f.Trim(), ApplicationsSeparator, s.Trim()));
        }

        private static System.Collections.Generic.List<string> ExtractNetworkInterfaces(SyncListTruck<HostNicDto> hostNicDtos)
        {
            var interfaces = new System.Collections.Generic.List<string>();

            var emptyInterface = string.Format("{0}{0}", CsvSeparator);

            for (var i = 0; i < 3; i++)
            {
                // A card that is missing, or lacks a valid IP or mask, is written as two
                // separators, which is three empty fields. A gateway is kept only when valid. One
                // entry is added per pass, so three are returned.
                if (hostNicDtos.Count < i + 1 || !NetworkValidators.IsValidIpAddress(hostNicDtos[i].IPAddress, true) || !NetworkValidators.IsValidIpAddress(hostNicDtos[i].SubNetMask, true))
                {
                    interfaces.Add(emptyInterface);
                    continue;
                }

                var gateway = NetworkValidators.IsValidIpAddress(hostNicDtos[i].DefaultGateway, true) ? hostNicDtos[i].DefaultGateway : string.Empty;
                interfaces.Add(string.Format("{1}{0}{2}{0}{3}", CsvSeparator, hostNicDtos[i].IPAddress, hostNicDtos[i].SubNetMask, gateway));
            }

            while (interfaces.Count < 3)
            {
                interfaces.Add(emptyInterface);
            }

            return interfaces;
        }
    }
}
