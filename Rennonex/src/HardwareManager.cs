using System;
using System.Management;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.VisualBasic.Devices;

namespace Rennonex
{
    /// <summary>
    /// This class provides methods to get the desired hardware information
    /// to create a windows application fingerprint with (MD5) hash.
    /// </summary>
    public static class HardwareManager
    {
        #region Private Static Member Variables

        /// <summary>
        /// Created once by the static constructor and reused by the available-memory properties,
        /// which read live values on each call.
        /// </summary>
        private static ComputerInfo _computerInfo;
        /// <summary>
        /// Captured once when the type is first used, so it does not change for the life of the
        /// process.
        /// </summary>
        private static long _totalPhysicalMemory;
        private static long _totalVirtualMemory;

        #endregion

        #region Constructor

        /// <summary>
        /// Static constructor to create a static instance.
        /// </summary>
        static HardwareManager()
        {
            // Runs once, before the first member of the class is used, so the memory totals are
            // fixed from then on.
            InitializeMembers();
        }

        /// <summary>
        /// This method will initialize all private static member variables.
        /// </summary>
        private static void InitializeMembers()
        {
            _computerInfo = new ComputerInfo();
            // ComputerInfo reports memory in bytes as an unsigned value; the cast to long keeps
            // that byte count unchanged for any real machine.
            _totalPhysicalMemory = (long)_computerInfo.TotalPhysicalMemory;
            _totalVirtualMemory = (long)_computerInfo.TotalVirtualMemory;
        }

        #endregion

        #region Private Static Functions (Methods)

        /// <summary>
        /// Creates a hardware data, which consists of Processor informaton, Bios information
        /// and motherboard information.
        /// </summary>
        /// <returns>All the hardware information as a single string with Processor, BIOS and motherboard
        /// separated by new line.</returns>
        private static string GetUniqueHardwareData()
        {
            // The order processor, BIOS, board is part of the hashed text, so reordering these
            // parts changes every fingerprint already issued.
            return "" + GetProcessorData() + Environment.NewLine + GetBiosData() + Environment.NewLine + GetMotherboardData();
        }

        /// <summary>
        /// This function converts a UTF8 string to hash code string (MD5) OS/Web version.
        /// </summary>
        /// <param name="text">UTF8 string to convert.</param>
        /// <param name="webVersion">Indicates whether the output is for the web app.</param>
        /// <returns>Converted string after the it is converted to MD5 hash string.</returns>
        private static string GetHexString(string text, bool webVersion)
        {
            // MD5 always yields 16 bytes, so both formatters below always receive 16 bytes.
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            // Encoding the text as UTF-8 makes the hash depend on the exact characters, including
            // the line breaks between the parts.
            byte[] bytes = new UTF8Encoding().GetBytes(text);
            byte[] hashBytes = provider.ComputeHash(bytes);


            // Dashed form: 39 characters. Plain form: 32 lowercase hex characters. The same input
            // gives the same hex digits in both, so the two forms differ only in dashes and letter
            // case.
            return webVersion ? GetHexStringWebVersion(hashBytes) : GetHexStringOSVersion(hashBytes);
        }


        /// <summary>
        /// This function converts a hash code byte array (hashBytes) to (MD5)
        /// hash code string (OS version when webVersion is false)
        /// </summary>
        /// <param name="bytes">Byte array to convert.</param>
        /// <remarks>
        /// The hash code string is calculated like in the below link.
        /// http://support.microsoft.com/kb/315580 (VB code example)
        /// </remarks>
        /// <returns>Converted string after the it is converted to MD5 hash string.</returns>
        private static string GetHexStringOSVersion(byte[] bytes)
        {
            // Dashed form: uppercase A-F, with a dash after every second byte except the last. For
            // 16 bytes that gives 8 groups of 4 hex digits.
            string hashHex = "";

            //Format each byte of the hash as a hexadecimal string.
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Each byte is split into two 4-bit halves, 0 to 15. The high half is written
                // first. For example, 0xAB gives 'A' then 'B'.
                Int32 byteValue = bytes[i];
                //Low half of the byte
                Int32 lowNibble = (byteValue & 0x0F);
                //High half of the byte
                Int32 highNibble = ((byteValue >> 4) & 0x0F);

                // 0x41 is 'A', so half values 10 to 15 map to 'A' through 'F'. Values 0 to 9 are
                // written as a single decimal digit.
                if (highNibble > 9)
                {
                    hashHex += ((Char)((highNibble - 10) + 0x41)).ToString();
                }
                else
                {
                    hashHex += highNibble.ToString();
                }

                if (lowNibble > 9)
                {
                    hashHex += ((Char)((lowNibble - 10) + 0x41)).ToString();
                }
                else
                {
                    hashHex += lowNibble.ToString().ToLower();
                }

                // (i + 1) % 2 == 0 marks the end of each two-byte pair. The next check leaves the
                // dash off after the final pair.
                if (((i + 1) % 2) == 0)
                {
                    if (i + 1 != bytes.Length)
                    {
                        //If it is not last, then separate by hypen
                        hashHex += ("-");
                    }
                }
            }
            return hashHex;
        }

        
        /// <summary>
        /// This function converts a hash code byte array (hashBytes) to (MD5)
        /// hash code string (Web version when webVersion is true)
        /// </summary>
        /// <param name="bytes">Byte array to convert.</param>
        /// <returns>Converted string after the it is converted to MD5 hash string.</returns>
        private static string GetHexStringWebVersion(byte[] bytes)
        {
            // Plain form: two lowercase hex digits per byte with no separators. For example, 0xAB
            // gives "ab", so 16 bytes give 32 characters.
            string hashHex = "";

            //Format each byte of the hash as a hexadecimal string.
            for (int i = 0; i < bytes.Length; i++)
            {
                Int32 byteValue = bytes[i];
                //Low half of the byte
                Int32 lowNibble = (byteValue & 0x0F);
                //High half of the byte
                Int32 highNibble = ((byteValue >> 4) & 0x0F);

                // Same nibble mapping as the dashed form, lowercased so letters come out as 'a' to
                // 'f'.
                if (highNibble > 9)
                {
                    hashHex += ((Char)((highNibble - 10) + 0x41)).ToString().ToLower();
                }
                else
                {
                    hashHex += highNibble.ToString();
                }

                if (lowNibble > 9)
                {
                    hashHex += ((Char)((lowNibble - 10) + 0x41)).ToString().ToLower();
                }
                else
                {
                    hashHex += lowNibble.ToString();
                }
            }
            return hashHex;
        }

        /// <summary>
        /// Gets hardaware data base on wmiClassPath and windows management instruction (WMI) Property.
        /// </summary>
        /// <param name="wmiClassPath">WMI Class path</param>
        /// <param name="wmiProperty">WMI Property</param>
        /// <returns>The property value of the first instance that has one, otherwise Not Available.</returns>
        private static string GetHardwareData(string wmiClassPath, string wmiProperty)
        {
            // The empty string means nothing has been found yet. An empty or whitespace result is
            // reported as Constants.NOT_AVAILABLE, so callers never see an empty value.
            string tempValue = "";
            try
            {
                // WMI failures, such as an unknown class or an access error, land in the outer
                // catch and yield Not Available rather than an exception.
                ManagementClass managementClass = new ManagementClass(wmiClassPath);
                var instances = managementClass.GetInstances();

                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
                {
                    ManagementObject managementObject;
                    while (enumerator.MoveNext())
                    {
                        managementObject = (ManagementObject)enumerator.Current;
                        // Only the first instance with a readable value is used. A null property
                        // throws on ToString, is caught, and the loop moves to the next instance.
                        if (string.IsNullOrEmpty(tempValue))
                        {
                            try
                            {
                                tempValue = managementObject[wmiProperty].ToString();
                                // The break keeps multi-instance classes (several processors or
                                // disks) from replacing the first value.
                                break;
                            }
                            catch
                            {
                                //Error in getting tempValue, hence we try with another enumerator.
                            }
                        }
                    }
                }
            }
            catch
            {
                //Will ignore the error
            }

            //Return the result either Not Available or the tempValue
            return string.IsNullOrWhiteSpace(tempValue) ? Constants.NOT_AVAILABLE : tempValue;
        }

        /// <summary>
        /// Gets hardaware data base on wmiClassPath and windows management instruction (WMI) Property.
        /// </summary>
        /// <param name="wmiClassPath">WMI Class path.</param>
        /// <param name="wmiProperty">WMI Property.</param>
        /// <param name="wmiMustBeTrue">The value of this parameter must be TRUE to get hardware data,
        /// otherwise we will ignore.</param>
        /// <returns>The property value of the first matching instance, otherwise Not Available.</returns>
        private static string GetHardwareData(string wmiClassPath, string wmiProperty, string wmiMustBeTrue)
        {
            // Like the two-argument overload, but an instance is considered only when its
            // wmiMustBeTrue property converts to the text "True".
            string tempValue = "";
            try
            {
                var instances = new ManagementClass(wmiClassPath).GetInstances();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        // This read is outside the inner try, so a null flag value throws to the
                        // outer catch and ends the search with Not Available.
                        if (managementObject[wmiMustBeTrue].ToString() == "True")
                        {
                            //Only Get the first one
                            if (tempValue == string.Empty)
                            {
                                try
                                {
                                    tempValue = managementObject[wmiProperty].ToString();
                                    break;
                                }
                                catch
                                {
                                    //Try another Enumerator
                                }
                            }
                        }
                    }
                }

            }
            catch
            {
                //Will ignore the error
            }

            //Return the result either Not Available or the tempValue
            return string.IsNullOrWhiteSpace(tempValue) ? Constants.NOT_AVAILABLE : tempValue;
        
        }


        /// <summary>
        /// Gets the processor data to be used as a unqiue hardware data.
        /// </summary>
        /// <returns>Processor data as combined string.</returns>
        private static string GetProcessorData()
        {
            // Fallback order: ProcessorId, then UniqueId, then Name, then Manufacturer. Each
            // lookup already returns Not Available rather than empty.
            string processorId = GetHardwareData("Win32_Processor", "ProcessorId");
            //If the processor id is not found, we will check for UniqueId and then the name.
            if (processorId == Constants.NOT_AVAILABLE)
            {
                processorId = GetHardwareData("Win32_Processor", "UniqueId");
                if (processorId == Constants.NOT_AVAILABLE)
                {
                    processorId = GetHardwareData("Win32_Processor", "Name");
                    if (processorId == Constants.NOT_AVAILABLE)
                    {
                        processorId = GetHardwareData("Win32_Processor", "Manufacturer");
                    }
                    // The clock speed is appended only when both ProcessorId and UniqueId are
                    // missing, so the id then looks like "Name-MaxClockSpeed".
                    processorId = processorId + "-" + GetHardwareData("Win32_Processor", "MaxClockSpeed");
                }
            }

            // This result is hashed, so the label text and brackets here are part of the
            // fingerprint as well.
            return "[Processor: Id = " + (string.IsNullOrWhiteSpace(processorId) ? Constants.NOT_AVAILABLE : processorId) + "]";
        }

        /// <summary>
        /// Gets bios data (like serial number, manufacturor, release date, bios version etc.)
        /// </summary>
        /// <returns>Bios data with all needed bios details.</returns>
        private static string GetBiosData()
        {
            string manufacturer, releaseDate, biosVersion, serialNumber, version, biosName;

            // Each field is looked up separately, so a missing field shows up as Not Available in
            // its slot and the dash count stays fixed.
            manufacturer = GetHardwareData("Win32_Bios", "Manufacturer");
            releaseDate = GetHardwareData("Win32_Bios", "ReleaseDate");
            biosVersion = GetHardwareData("Win32_Bios", "BIOSVersion");
            serialNumber = GetHardwareData("Win32_Bios", "SerialNumber");
            version = GetHardwareData("Win32_Bios", "Version");
            biosName = GetHardwareData("Win32_Bios", "Name");

            // Six fields joined by five dashes, always in this order, because the combined string
            // feeds the fingerprint hash.
            string biosId = manufacturer + "-" + releaseDate + "-" + biosVersion + "-" + serialNumber + "-" + version + "-" + biosName;

            return "[BIOS info: BIOSId = " + biosId + "]";
        }

        /// <summary>
        /// Gets Motherboard data
        /// </summary>
        /// <returns>Motherboard data with all needed details.</returns>
        private static string GetMotherboardData()
        {
            string model, manufacturer, name, serialNumber;

            model = GetHardwareData("Win32_BaseBoard", "Model");
            manufacturer = GetHardwareData("Win32_BaseBoard", "Manufacturer");
            name = GetHardwareData("Win32_BaseBoard", "Name");
            serialNumber = GetHardwareData("Win32_BaseBoard", "SerialNumber");

            // Four fields joined in a fixed order. A missing field becomes Not Available rather
            // than empty.
            string mbInfo = model + "-" + manufacturer + "-" + name + "-" + serialNumber;
            return "[Motherboard: Version = " + mbInfo + "]";

        }

        /// <summary>
        /// Gets disk data
        /// </summary>
        /// <returns>Disk data with all the needed details.</returns>
        private static string GetDiskData()
        {
            string model, manufacturer, signature, heads;

            model = GetHardwareData("Win32_DiskDrive", "Model");
            manufacturer = GetHardwareData("Win32_DiskDrive", "Manufacturer");
            signature = GetHardwareData("Win32_DiskDrive", "Signature");
            heads = GetHardwareData("Win32_DiskDrive", "TotalHeads");

            // Only the first disk that has each property contributes; each property may come from
            // a different disk.
            string diskData = model + "-" + manufacturer + "-" + signature + "-" + heads;
            return "[Disk info: ID = " + diskData + "]";
        }

        /// <summary>
        /// Gets video controller data i.e. (DriverVersion, Name).
        /// </summary>
        /// <returns>Video data with all needed video details.</returns>
        private static string GetVideoControllerData()
        {
            string driver = GetHardwareData("Win32_VideoController", "DriverVersion");
            string name = GetHardwareData("Win32_VideoController", "Name");

            return "[Video info: ID = " + driver + "-" + name + "]";
        }

        /// <summary>
        /// Gets MAC Address i.e., network card data
        /// </summary>
        /// <returns>MAC adress as string.</returns>
        private static string GetMacData()
        {
            //Find a MAC Address which fulfill the following condition.
            //1) IPEnabled must be true
            //2) MACAddress is not null
            string macAddress = GetHardwareData("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
            // GetHardwareData already maps empty results to Not Available, so this line adds no
            // new case.
            macAddress = string.IsNullOrWhiteSpace(macAddress) ? Constants.NOT_AVAILABLE : macAddress;
            return "[MAC: MACAddress= " + macAddress + "]";
        }

        #endregion

        #region Static Public Properties


        /// <summary>
        /// Get the current total Physical memory installed on a machine.
        /// </summary>
        public static long TotalPhysicalMemory
        {
            get { return _totalPhysicalMemory; }
        }

        /// <summary>
        /// Gets the current available physical memory installed on a machine.
        /// </summary>
        public static long AvailablePhysicalMemory
        {
            // Read live on every call, unlike the totals cached at start-up.
            get { return (long)_computerInfo.AvailablePhysicalMemory; }
        }

        /// <summary>
        /// Gets the total virtual memory
        /// </summary>
        public static long TotalVirtualMemory
        {
            get { return _totalVirtualMemory; }
        }

        /// <summary>
        /// Gets the available virtual memory
        /// </summary>
        public static long AvailableVirtualMemory
        {
            // Read live on every call, unlike the totals cached at start-up.
            get { return (long)_computerInfo.AvailableVirtualMemory; }
        }

        /// <summary>
        /// This property indicates whether the current OS is Windows OS 8 and higher.
        /// </summary>
        public static bool IsWindowsOS8OrHigher
        {
            get
            {
                OperatingSystem osInfo = Environment.OSVersion;
                // 6.2.9200 is the Windows 8 version number. Later versions compare greater or
                // equal, so they also return true.
                Version version8 = new Version(6, 2, 9200, 0);
                // Non-NT platforms always return false, whatever their version number.
                return ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version >= version8));
            }
        }

        #endregion

        #region Static Public Methods

        /// <summary>
        /// Creates a unique hash id for an executing application with the following parameters.
        /// </summary>
        /// <remarks>
        /// Hard ware details are used to create the fingerprint.
        /// This is a MD5 hash algorithm
        /// </remarks>
        /// <param name="useUserName">It is advisable to use the logged in user name for added uniqueness.
        /// But in a developer scenario, when the app logged into two accounts this could generate separate
        /// fingerprints, so this flag lets the developer specify whether to use the user name.
        /// </param>
        /// <param name="useNewGuid">It is advisable to use the new Guid.
        /// Set this parameter to false if one does not want to use the new guid.
        /// </param>
        /// <param name="useCurrentTime">If this value is true, it appends the current time into the unique hash.
        /// (this is optional default is false). 
        /// Use it wisely in case of the need.
        /// If you are too care about the uniqueness it is better not to use this parameter.
        /// </param>       
        /// <param name="additionalData">When this value is not null, the current time is appended
        /// to make it more unique.
        /// </param>
        /// <param name="webVersion">
        /// This is an optional parameter, if set create the complete string as HEX string from the byte
        /// array with out any format.
        /// if false creates a hash string with hypen (this is the OS default output).
        /// </param>
        /// <remarks>
        /// Do note that for all individual computers the hard ware serial numbers will be different.
        /// Don't  use this for any other thing other than creating hash fingerprint on an application.
        /// </remarks>
        /// <returns>Creates a fingerprint string</returns>
        public static string CreateAppFingerPrint(bool useUserName, bool useNewGuid, bool useCurrentTime, string additionalData,
            bool webVersion)
        {
            // The same machine gives the same fingerprint only when useNewGuid and useCurrentTime
            // are false. A new Guid makes every call unique.
            string fingerPrint = GetUniqueHardwareData();

            // Each optional part goes on its own line with a fixed label, and they are added in a
            // fixed order. Changing the labels or the order changes the hash.
            if (useUserName)
                fingerPrint += Environment.NewLine + "user:" + Environment.UserName;

            if (useNewGuid)
                fingerPrint += Environment.NewLine + "guid:" + Guid.NewGuid().ToString();

            if (useCurrentTime)
                fingerPrint += Environment.NewLine + "time:" + DateTime.Now.Ticks.ToString();

            // The text of additionalData itself is not added here. Only the current tick count is
            // appended, and only when additionalData is non-null. An empty string counts as
            // non-null.
            if (additionalData != null)
            {
                fingerPrint += Environment.NewLine + "other:" + DateTime.Now.Ticks.ToString();
            }

            // The returned string is only the hex form of the hash. The hardware text itself is
            // not returned.
            return GetHexString(fingerPrint, webVersion);
        }

        /// <summary>
        /// Gets all the hardware support that is available on a LAN machine
        /// </summary>
        /// <returns>All hardware + disk + serial number's as a single combined string.</returns>
        public static string GetHardwareData()
        {
            string hardwareString = "";
            int i = 0;
            // This is a report built by reflection. GetMethods() returns only public methods, so
            // private helpers are never called. Object's instance methods are skipped by the
            // Static filter. Property getters such as get_TotalPhysicalMemory are included.
            MethodInfo[] methods = typeof(HardwareManager).GetMethods();
            foreach (MethodInfo method in methods)
            {
                try
                {
                    string name = "GetHardwareData";
                    // This method's own name is excluded so that it does not call itself without
                    // end.
                    if (!name.Equals(method.Name) && method.Attributes.HasFlag(MethodAttributes.Static)
                        && method.Attributes.HasFlag(MethodAttributes.Public))
                    {
                        // The header is added before Invoke. A method that needs arguments, such
                        // as CreateAppFingerPrint, therefore still appears, followed by an
                        // "Error:" line from the catch.
                        hardwareString += ++i + "]:== " + method.Name + ": ";
                        // Invoke passes no arguments, so only parameterless public static methods
                        // produce a value. The null-conditional turns a null result into an empty
                        // entry.
                        hardwareString += method.Invoke(null, null)?.ToString() + Environment.NewLine;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one method is recorded in the report and does not stop the
                    // others.
                    hardwareString += "Error: " + ex.Message + Environment.NewLine;
                }
            }
            return hardwareString;
        }

        /// <summary>
        /// Gets the processor ID of a LAN Machine
        /// </summary>
        /// <returns>The required processor ID of LAN machine, using which the application
        /// token can be generated.</returns>
        public static string GetProcessorId()
        {
            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection instances = managementClass.GetInstances();
            string processorId = string.Empty;
            foreach (ManagementObject managementObject in instances)
            {
                // Only the first processor is read. If ProcessorId is null, this throws to the
                // caller. An empty result means no instances were returned.
                processorId = managementObject.Properties["ProcessorId"].Value.ToString();
                break;
            }

            return processorId;
        }

        /// <summary>
        /// Gets the unique HDD serial number on a LAN machine.
        /// </summary>
        /// <returns>The HDD serial number on a LAN machine</returns>
        public static string GetHddSerialNo()
        {
            ManagementClass managementClass = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection instances = managementClass.GetInstances();
            string serialNo = string.Empty;

            using (ManagementObjectCollection.ManagementObjectEnumerator objectEnumerator =
                                instances.GetEnumerator())
            {
                ManagementObject managementObject;
                while (objectEnumerator.MoveNext())
                {
                    managementObject = (ManagementObject)objectEnumerator.Current;
                    // Serials from every disk are joined with no separator. Convert.ToString turns
                    // a null serial into an empty string, so a serial-less disk adds nothing.
                    serialNo += Convert.ToString(managementObject["SerialNumber"]);
                }
            }
            return serialNo;
        }

        /// <summary>
        /// This method gets the Mac address of a LAN machine using which the application token is generated.
        /// </summary>
        /// <returns>The unique Mac address of a LAN machine</returns>
        public static string GetMacAddress()
        {
            string macAddress = string.Empty;
            ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection instances = managementClass.GetInstances();
            macAddress = string.Empty;
            foreach (ManagementObject managementObject in instances)
            {
                // Stops at the first IP-enabled adapter that has a MAC address.
                if (macAddress != string.Empty)
                    break;
                // This unboxing cast throws if IPEnabled is null. The ToString on the next line
                // throws if an enabled adapter has no MacAddress.
                if ((bool)managementObject["IPEnabled"])
                    macAddress = managementObject["MacAddress"].ToString();
            }

            // Only dots are removed, so a value in colon form is returned unchanged.
            if (!string.IsNullOrWhiteSpace(macAddress))
                macAddress = macAddress.Replace(".", "");

            return macAddress;
        }

        /// <summary>
        /// Gets the windows OS board manufacturer
        /// </summary>
        /// <returns>Board manufacturer as string.</returns>
        public static string GetBoardMaker()
        {
            string info = "";
            ManagementObjectSearcher managementObjectSearcher =
                new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection instances = managementObjectSearcher.Get();
            // There is no break, so with several instances the last one read decides the result.
            foreach (ManagementObject managementObject in instances)
            {
                try
                {
                    info = managementObject.GetPropertyValue("Manufacturer").ToString();
                }
                catch
                {
                    // A failed read reports Constants.NOT_AVAILABLE here, while the sibling
                    // methods below use "Unknown" or "None".
                    info = Constants.NOT_AVAILABLE;
                }
            }
            return info;
        }

        /// <summary>
        /// Gets the windows OS board product ID
        /// </summary>
        /// <returns>Board product as string.</returns>
        public static string GetBoardProductId()
        {
            string info = "";
            ManagementObjectSearcher managementObjectSearcher =
                new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection instances = managementObjectSearcher.Get();
            // There is no break, so the last board instance read decides the result.
            foreach (ManagementObject managementObject in instances)
            {
                try
                {
                    info = managementObject.GetPropertyValue("Product").ToString();
                }
                catch
                {
                    info = "Unknown";
                }
            }

            return info;
        }

        /// <summary>
        /// Get the cd-rom drive information of windows OS
        /// </summary>
        /// <returns>The CD ROM drive information string</returns>
        public static string GetCdRomDrive()
        {
            string info = "";
            ManagementObjectSearcher managementObjectSearcher =
                new ManagementObjectSearcher("root\\CIMV2", "select * from Win32_CDROMDrive");
            ManagementObjectCollection.ManagementObjectEnumerator objectEnumerator =
                managementObjectSearcher.Get().GetEnumerator();
            // There is no break, so the last drive's value wins. With no drives the result is the
            // empty string.
            while (objectEnumerator.MoveNext())
            {
                ManagementObject managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    info = managementObject.GetPropertyValue("MfrAssignedRevisionLevel").ToString();
                }
                catch
                {
                    info = "None";
                }
            }
            return info;
        }


        /// <summary>
        /// Gets the windows OS computer BIOS manufacturer name
        /// </summary>
        /// <returns>BIOS manufacturer as string.</returns>
        public static string GetBiosMaker()
        {
            string info = "";
            var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            // There is no break, so the last BIOS instance read decides the result. With no
            // instances the result is empty.
            while (objectEnumerator.MoveNext())
            {
                var managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    info = managementObject.GetPropertyValue("Manufacturer").ToString();
                }
                catch
                {
                    info = "None";
                }
            }
            return info;
        }


        /// <summary>
        /// Gets the windows OS BIOS serial number
        /// </summary>
        /// <returns>BIOS serial number as string.</returns>
        public static string GetBiosSerNo()
        {
            string info = "";
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            ManagementObjectCollection.ManagementObjectEnumerator objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            // There is no break, so the last instance read decides the result. A null serial
            // becomes "None".
            while (objectEnumerator.MoveNext())
            {
                ManagementBaseObject managementObject = objectEnumerator.Current;
                try
                {
                    info = managementObject.GetPropertyValue("SerialNumber").ToString();
                }
                catch
                {
                    info = "None";
                }
            }
            return info;
        }


        /// <summary>
        /// Gets the BIOS caption of ideal windows machine.
        /// </summary>
        /// <returns>The BIOS caption of windows operating system.</returns>
        public static string GetBiosCaption()
        {
            string info = "";
            var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            // There is no break, so the last instance read decides the result. A null caption
            // becomes "None".
            while (objectEnumerator.MoveNext())
            {
                var managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    info = managementObject.GetPropertyValue("Caption").ToString();
                }
                catch
                {
                    info = "None";
                }
            }
            return info;
        }

        /// <summary>
        /// This methods gets the user account name.
        /// </summary>
        /// <returns>User account name</returns>
        public static string GetAccountName()
        {
            string info = "";
            var managementObjectSearcher =
                new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Account WHERE LocalAccount=True");
            var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            while (objectEnumerator.MoveNext())
            {
                var managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    // Local groups and other accounts are listed too; only the signed-in user's
                    // account is taken.
                    string name = managementObject.GetPropertyValue("Name").ToString();
                    if (string.Equals(name, Environment.UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        info = name;
                        break;
                    }
                }
                catch
                {
                    info = "None";
                }
            }
            return info;
        }

        /// <summary>
        /// Gets the total physical memory in windows.
        /// </summary>
        /// <returns>Physical memory as long</returns>
        public static long GetPhysicalMemory()
        {

            // Sums Capacity, which is in bytes, over every memory module. For example, two 8 GiB
            // modules give 17179869184. Any failure returns 0, or the sum read up to that point.
            long cap = 0;
            try
            {
                var managementScope = new ManagementScope();
                var objectQuery = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);
                var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();

                while (objectEnumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)objectEnumerator.Current;
                    // Convert.ToInt64 maps a null Capacity to 0, so that module adds nothing.
                    cap = cap + Convert.ToInt64(managementObject["Capacity"]);
                }
            }
            catch
            {
                //Ignore the error
            }
            return cap;
        }

        /// <summary>
        /// Gets the count of RAM-SLOTS in a windows machine.
        /// </summary>
        /// <returns>Total no of RAM slots</returns>
        public static string GetNoRamSlots()
        {
            var managementScope = new ManagementScope();
            var objectQuery = new ObjectQuery("SELECT * FROM Win32_PhysicalMemoryArray");

            var managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);
            int count = 0;

            //Only executes when there are items, using enumerator.
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
            {
                // Each array overwrites count, so with several memory arrays only the last one's
                // MemoryDevices is returned.
                while (enumerator.MoveNext())
                {
                    //Get total no of available slots.
                    count = Convert.ToInt32(((ManagementObject)enumerator.Current)["MemoryDevices"]);
                }
            }
            return count.ToString();
        }

        /// <summary>
        /// Gets the windows processor manufacturer
        /// </summary>
        /// <remarks>
        /// This method depends upon the system with Win32_Processor class.
        /// </remarks>
        /// <returns>
        /// Processor manufacturer as string.
        /// </returns>
        public static string GetCpuManufacturer()
        {
            var managementClass = new ManagementClass("Win32_Processor");
            string manufacture = string.Empty;
            using (var managementObjectCollectionEnumerator = managementClass.GetInstances().GetEnumerator())
            {
                while (managementObjectCollectionEnumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)managementObjectCollectionEnumerator.Current;
                    // The first manufacturer read is kept. Later processors are still enumerated
                    // but ignored.
                    if (manufacture == string.Empty)
                    {
                        manufacture = managementObject.Properties["Manufacturer"].Value.ToString();
                    }
                }
            }

            return manufacture;
        }

        /// <summary>
        /// Gets the processor speed of windows operating system in MHz
        /// </summary>
        /// <returns>The procesor speed (current) in MHz</returns>
        public static int GetCpuCurrentClockSpeed()
        {
            var managementClass = new ManagementClass("Win32_Processor");
            int clockSpeed = 0;
            using (var managementObjectCollectionEnumerator = managementClass.GetInstances().GetEnumerator())
            {
                while (managementObjectCollectionEnumerator.MoveNext())
                {
                    var managementObject = (ManagementObject)managementObjectCollectionEnumerator.Current;
                    // The first non-zero speed is kept. A processor that reports 0 lets the next
                    // one supply the value.
                    if (clockSpeed == 0)
                    {
                        clockSpeed = Convert.ToInt32(managementObject.Properties["CurrentClockSpeed"].Value.ToString());
                    }
                }
            }
            return clockSpeed;
        }

        /// <summary>
        /// Gets the default IP gateway of the first IP enabled network adapter that has one, with the dots removed.
        /// </summary>
        /// <returns>The default IP gateway as string.</returns>
        public static string GetDefaultIpGateway()
        {
            string ipGateWay = string.Empty;
            var managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            using var enumerator = managementClass.GetInstances().GetEnumerator();
            while (enumerator.MoveNext())
            {
                var managementObject = (ManagementObject)enumerator.Current;
                if (ipGateWay == string.Empty && (bool)managementObject["IPEnabled"] && managementObject["DefaultIPGateway"] != null)
                {
                    string[] gateways = (string[])managementObject["DefaultIPGateway"];
                    ipGateWay = string.Join(",", gateways);
                    break;
                }
            }
            return ipGateWay.Replace(".", "");
        }

        /// <summary>
        /// Gets the speed of processor in windows OS in GigaHertz
        /// </summary>
        /// <returns>Current Procesor speed in GHz</returns>
        public static double? GetCpuSpeedInGHz()
        {
            double? mhz = null;
            using (var managementClass = new ManagementClass("Win32_Processor"))
            {
                foreach (ManagementObject managementObject in managementClass.GetInstances())
                {
                    // CurrentClockSpeed is read as an unsigned value in MHz, so multiplying by
                    // 1e-3 turns 3400 into 3.4. Null is returned when there are no processor
                    // instances.
                    mhz = 1e-3 * (uint)managementObject.Properties["CurrentClockSpeed"].Value;
                    //Get the first one, rest don't have any use, hence break.
                    break;
                }
            }
            return mhz;
        }

        /// <summary>
        /// Gets the language which is currently installed and being used on windows OS.
        /// </summary>
        /// <returns>The current language being used on windows os.</returns>
        public static string GetCurrentLanguage()
        {
            // CurrentLanguage is read from Win32_BIOS, so it is the BIOS language setting, not the
            // Windows display language.
            var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            var languageInOs = string.Empty;

            var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            while (objectEnumerator.MoveNext())
            {
                var managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    languageInOs = managementObject.GetPropertyValue("CurrentLanguage").ToString();
                    // The first readable value ends the loop. A failed read records "None" and
                    // moves on to the next instance.
                    break;
                }
                catch
                {
                    languageInOs = "None";
                }
            }           
            return languageInOs;
        }


        /// <summary>
        /// Gets the OS information (i.e., caption, name and install date).
        /// </summary>
        /// <returns>OS Information</returns>
        public static string GetOsInformation()
        {
            //Creating a new management class and querying for 
            //computer objects.
            var managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

            //Create an empty string which will hold the information.
            var osInformation = string.Empty;

            //Take the first OS object and combine its properties together as the string.
            var objectEnumerator = managementObjectSearcher.Get().GetEnumerator();
            while (objectEnumerator.MoveNext())
            {
                var managementObject = (ManagementObject)objectEnumerator.Current;
                try
                {
                    //If any error will return the value jus as "Error"
                    osInformation = ((string)managementObject["Caption"]).Trim() + "," + //Added "," to separate them
                                    (string)managementObject["Name"] + "," +
                                    (string)managementObject["InstallDate"];
                    // Only the first operating-system instance is used.
                    break;
                }
                catch
                {
                    osInformation = "Error";
                }
            }
            return osInformation;
        }

        /// <summary>
        /// Gets the Processor information of the windows operating system
        /// </summary>
        /// <returns>Processor name, caption and id separated by comma.</returns>
        public static string GetProcessorInformation()
        {
            string strProcessorDescription;
            var managementClass = new ManagementClass("Win32_Processor");
            var processorInformation = string.Empty;
            using (var objectEnumerator = managementClass.GetInstances().GetEnumerator())
            {
                while (objectEnumerator.MoveNext())
                {
                    var processor = objectEnumerator.Current;
                    strProcessorDescription = (string)processor["Name"];

                    // These replacements shorten text of the form "Family x Model y Stepping z"
                    // and turn ": " into a space. The results are then comma-joined with Caption
                    // and ProcessorId.
                    strProcessorDescription = strProcessorDescription.Replace("Family ", "");                        
                    strProcessorDescription = strProcessorDescription.Replace(" Model ", "");                        
                    strProcessorDescription = strProcessorDescription.Replace(" Stepping ", "");
                    strProcessorDescription = strProcessorDescription.Replace(": ", " ");

                    // There is no break, so with several processors the last one's description is
                    // returned.
                    processorInformation = strProcessorDescription + "," + //Seperate using "," comma.
                                           ((string)processor["Caption"]) + "," +
                                           (string)processor["ProcessorId"];
                }
            }
            return processorInformation;
        }

        /// <summary>
        /// Gets the name of the windows computer.
        /// </summary>
        /// <returns>Returns host computer name.</returns>
        public static string GetComputerName()
        {
            var managementClass = new ManagementClass("Win32_ComputerSystem");
            var computerName = string.Empty;
            using (var objectEnumerator = managementClass.GetInstances().GetEnumerator())
            {
                while (objectEnumerator.MoveNext())
                {
                    // There is no break, so the last instance wins. Win32_ComputerSystem normally
                    // has a single instance.
                    computerName = (string)objectEnumerator.Current["Name"];
                }
            }
            return computerName;
        }

        #endregion
    }
}
