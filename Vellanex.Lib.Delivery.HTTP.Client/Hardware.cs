using System;
using System.Management;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace Vellanex.Lib.Delivery.HTTP.Client {
public class Hardware
{
    public static byte[] seed = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetEligibleSerial()
    {
        return FindMACAddress();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetElegibleHardDriveSerial()
    {
        try
        {
            // For a system directory such as C:\Windows\system32 the root is "C:\", which becomes
            // "C:" to match WMI's logical disk names.
            string systemLetter = Path.GetPathRoot(Environment.SystemDirectory);
            if (systemLetter.EndsWith("\\"))
                systemLetter = systemLetter.Replace("\\", "");
            foreach (HardDrive harddrive in GetHarddriveSerial())
            {
                foreach (string letter in harddrive.Letters)
                {
                    string[] parts = letter.Split(new char[] { ',' });
                    // Each letter entry has the form "C:,<volume serial>", so parts[0] is the
                    // drive letter, compared against the system root with its trailing backslash
                    // removed.
                    if (parts.Length > 1 && parts[0].Equals(systemLetter))
                    {
                        // A missing serial, stored as "None" by GetHarddriveSerial, reduces to an
                        // empty string here in any letter case, so the volume serial of the system
                        // drive is returned instead.
                        if (harddrive.SerialNo.ToUpper().Replace("NONE", "") == "")
                            return parts[1];
                        else
                            return harddrive.SerialNo;
                    }
                }
            }
        }
        catch{}
        // Reached when no disk carries the system drive letter or any WMI query throws; callers
        // receive an empty string rather than an exception.
        return "";
    }

    /// <summary>
    /// Finds the HDD serial
    /// </summary>
    /// <returns>List of HDD names and serial</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<HardDrive> GetHarddriveSerial()
    {
        List<HardDrive> result = new List<HardDrive>();
        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

        foreach (ManagementObject wmi_HD in searcher.Get())
        {
            List<string> letters = new List<string>();
            foreach (ManagementObject partition in wmi_HD.GetRelated("Win32_DiskPartition"))
            {
                foreach (ManagementBaseObject logicalDisk in partition.GetRelated("Win32_LogicalDisk"))
                {
                    string name = logicalDisk["Name"].ToString();
                    string volumeSerial = logicalDisk["VolumeSerialNumber"].ToString();
                    if (!string.IsNullOrEmpty(name))
                        letters.Add(name + "," + volumeSerial);
                }
            }

            result.Add(new HardDrive {
                Model = wmi_HD["Model"].ToString(),
                Type = wmi_HD["InterfaceType"].ToString(),
                Letters = letters.ToArray()
            });
        }

        // Serials are matched to drives by position: the n-th Win32_PhysicalMedia row is assigned
        // to the n-th Win32_DiskDrive entry, and rows beyond the drive count are dropped. Drives
        // with no matching row keep a null SerialNo.
        searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

        {
            int count = 0;
            foreach (ManagementObject wmi_HD in searcher.Get())
            {
                if (count >= result.Count)
                    break;
                var hd = result[count];
                if (wmi_HD["SerialNumber"] == null)
                {
                    hd.SerialNo = "None";
                } else {
                    hd.SerialNo = wmi_HD["SerialNumber"].ToString();
                }
                count++;
            }
            return result;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FindMACAddress()
    {
        ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
        ManagementObjectCollection moc = mc.GetInstances();
        StringBuilder mac = new StringBuilder();
        foreach (ManagementObject mo in moc)
        {
            // Only adapters bound to IP are read; others are disposed without contributing.
            if ((bool)mo["IPEnabled"])
            {
                string 
                    mAddr = mo["MacAddress"].ToString();
                // Addresses made only of zeros and colons are skipped, so an adapter reporting
                // 00:00:00:00:00:00 adds nothing. Kept addresses are joined by commas in
                // enumeration order.
                if(mAddr.Replace("0", "").Replace(":", "").Trim()!="") {
                    if (mac.Length > 0)
                        mac.Append(",");
                    mac.Append(mAddr);
                }
                    
            }
            mo.Dispose();
        }
        return mac.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetCPUId()
    {
        string cpuInfo = string.Empty;//holds the final result
        ManagementClass mc = new ManagementClass("Win32_Processor");
        ManagementObjectCollection moc = mc.GetInstances();

        // Every instance is enumerated but only the first one's value is kept; with no processors
        // the result is empty.
        foreach (ManagementObject mo in moc)
        {
            if (cpuInfo == string.Empty)
            {//only return cpuInfo from first CPU
                cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
            }
        }
        return cpuInfo;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetCPUManufacturer()
    {
        string cpuInfo = string.Empty;//holds the final result
        ManagementClass mc = new ManagementClass("Win32_Processor");
        ManagementObjectCollection moc = mc.GetInstances();

        foreach (ManagementObject mo in moc)
        {
            if (cpuInfo == string.Empty)
            {//only return cpuInfo from first CPU
                cpuInfo = mo.Properties["Manufacturer"].Value.ToString();
            }
        }
        return cpuInfo;
}
}

/// <summary>
/// A hard drive object
/// </summary>
public class HardDrive
{
    /// <summary>
    /// The HD model
    /// </summary>
    public string Model { get; set; }
    /// <summary>
    /// The interface type
    /// </summary>
    public string Type { get; set; }
    /// <summary>
    /// The serial No.
    /// </summary>
    public string SerialNo { get; set; }

    /// <summary>
    /// Each entry is "letter,volume serial", for example "C:,1A2B3C4D".
    /// </summary>
    public string[] Letters { get; set; }
}
}
