/*
 * Builds a device identifier by querying WMI for the BIOS, baseboard and computer-system-product
 * serials in that order, taking the first one accepted. If none is accepted, it hashes the machine
 * name with the first processor ID and physical adapter MAC found. Both Config constructors call
 * GetDeviceId. GetSystemInfo separately gathers environment values plus the computer's
 * manufacturer and model into a dictionary.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Serilog;

namespace IxmeDex.Utils
{
    public static class SystemInfoHelper
    {
        public static string GetDeviceId()
        {
            // Each serial lookup catches its own failures and returns null, so this catch covers
            // only errors raised outside those lookups.
            try
            {
                // Try multiple methods to get a unique device ID, using the one that can give us the actual device serial number directly

                // Method 1: Try to get the BIOS serial number directly
                string biosSerial = GetBiosSerialNumber();
                // A serial made only of spaces passes the helper's check, is trimmed to "" there
                // and is rejected here, so the search moves on to the next source.
                if (!string.IsNullOrEmpty(biosSerial))
                {
                    // The serial is logged at Debug, so it reaches error.log only when the minimum
                    // level is Debug.
                    Log.Debug("Using BIOS serial number as device ID: {BiosSerial}", biosSerial);
                    return biosSerial;
                }

                // Method 2: Try to get motherboard serial number
                string motherboardSerial = GetMotherboardSerialNumber();
                if (!string.IsNullOrEmpty(motherboardSerial))
                {
                    Log.Debug("Using motherboard serial number as device ID: {MotherboardSerial}", motherboardSerial);
                    return motherboardSerial;
                }

                // Method 3: Try to get system serial number
                string systemSerial = GetSystemSerialNumber();
                if (!string.IsNullOrEmpty(systemSerial))
                {
                    Log.Debug("Using system serial number as device ID: {SystemSerial}", systemSerial);
                    return systemSerial;
                }

                // Method 4: Fallback to a combination of system-specific data. This shouldn't be normally reached, but it's here as a last resort.
                string generatedId = GenerateSystemBasedId();
                Log.Debug("Generated system-based device ID: {GeneratedId}", generatedId);
                return generatedId;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to get device ID, using fallback");
                return GenerateFallbackId();
            }
        }

        private static string GetBiosSerialNumber()
        {
            try
            {
                // Only the first instance that passes the filter is returned. Disposing the
                // searcher ends the WMI query either way.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string serial = obj["SerialNumber"]?.ToString();
                        // The comparison is exact, case-sensitive and made on the untrimmed value,
                        // so a listed literal with extra spaces would be accepted.
                        if (!string.IsNullOrEmpty(serial) && serial != "To be filled by O.E.M." && serial != "System Serial Number")
                        {
                            return serial.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to get BIOS serial number");
            }
            return null;
        }

        private static string GetMotherboardSerialNumber()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string serial = obj["SerialNumber"]?.ToString();
                        // The second rejected literal differs from the BIOS and system checks.
                        if (!string.IsNullOrEmpty(serial) && serial != "To be filled by O.E.M." && serial != "Base Board Serial Number")
                        {
                            return serial.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to get motherboard serial number");
            }
            return null;
        }

        private static string GetSystemSerialNumber()
        {
            try
            {
                // Reads IdentifyingNumber rather than SerialNumber from this class and rejects the
                // same literals as the BIOS check.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string serial = obj["IdentifyingNumber"]?.ToString();
                        if (!string.IsNullOrEmpty(serial) && serial != "To be filled by O.E.M." && serial != "System Serial Number")
                        {
                            return serial.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to get system serial number");
            }
            return null;
        }

        private static string GenerateSystemBasedId()
        {
            try
            {
                // Create a unique ID based on multiple system components
                StringBuilder idBuilder = new StringBuilder();
                
                // Add machine name
                idBuilder.Append(Environment.MachineName);
                
                // Add processor info
                try
                {
                    // If this query fails, the empty catch leaves the builder holding only the
                    // machine name.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            string processorId = obj["ProcessorId"]?.ToString();
                            if (!string.IsNullOrEmpty(processorId))
                            {
                                idBuilder.Append(processorId);
                                break;
                            }
                        }
                    }
                }
                catch { }

                // Add network adapter MAC address
                try
                {
                    // Only adapters flagged as physical are queried, and the first one with a
                    // non-empty MAC is used.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = True"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            string macAddress = obj["MACAddress"]?.ToString();
                            if (!string.IsNullOrEmpty(macAddress))
                            {
                                idBuilder.Append(macAddress);
                                break;
                            }
                        }
                    }
                }
                catch { }

                // Generate a hash of the combined information
                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(idBuilder.ToString()));
                    // SHA-256 gives 32 bytes, which is 44 Base64 characters. The first 16 are
                    // kept, then '/' and '+' are removed, so the ID can be shorter than 16. The
                    // same inputs give the same ID on every run.
                    return Convert.ToBase64String(hashBytes).Substring(0, 16).Replace("/", "").Replace("+", "").Replace("=", "");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to generate system-based ID");
                return GenerateFallbackId();
            }
        }

        private static string GenerateFallbackId()
    {
        // Machine name, a hyphen and the UTC time as 14 digits down to the second, so the value
        // differs between calls made in different seconds.
        string fallbackId = $"{Environment.MachineName}-{DateTime.UtcNow:yyyyMMddHHmmss}";
        Log.Warning("Using fallback device ID: {FallbackId}", fallbackId);
        return fallbackId;
    }        public static System.Collections.Generic.Dictionary<string, object> GetSystemInfo()
        {
            // The base entries come from Environment; working_set is the process's working set in
            // bytes when called.
            var systemInfo = new System.Collections.Generic.Dictionary<string, object>
            {
                ["machine_name"] = Environment.MachineName,
                ["os_version"] = Environment.OSVersion.ToString(),
                ["processor_count"] = Environment.ProcessorCount,
                ["system_directory"] = Environment.SystemDirectory,
                ["user_domain_name"] = Environment.UserDomainName,
                ["user_name"] = Environment.UserName,
                ["working_set"] = Environment.WorkingSet
            };

            try
            {
                // Get additional hardware information this is useful for debugging and support
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    // Only the first instance is read. If none is returned, the manufacturer and
                    // model keys are not added.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        systemInfo["manufacturer"] = obj["Manufacturer"]?.ToString();
                        systemInfo["model"] = obj["Model"]?.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the dictionary keeps its base entries, and any manufacturer or model
                // already set may be null.
                Log.Debug(ex, "Failed to get additional system information");
            }

            return systemInfo;
        }
    }
}
