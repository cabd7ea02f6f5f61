/*
 * Lists installed printer names by querying WMI's Win32_Printer class, skipping entries without a
 * name or port and names matching a virtual-printer keyword. For USB-only or serial-only requests
 * it also drops printers whose lowercased port name lacks "usb" or "com".
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using IxmeDex.Enum;

namespace IxmeDex.Service
{
    public class PrinterService
    {
        /// <summary>
        /// Matched as substrings of the lowercased printer name, so "Foxit Reader PDF Printer" is
        /// excluded by both "foxit" and "pdf".
        /// </summary>
        private static readonly List<string> VirtualPrinterKeywords = new List<string>
        {
            "pdf", "xps", "onenote", "fax", "microsoft print", "virtual", "snagit", "cute pdf", "foxit", "adobe", "docuprint", "anydesk"
        };

        public List<string> GetAvailablePrinters(PrinterConnectionType connectionType = PrinterConnectionType.All)
        {
            var printers = new List<string>();

            using (var searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_Printer")))
            {
                foreach (ManagementObject printer in searcher.Get())
                {
                    var name = printer["Name"]?.ToString();
                    // Lowercased once so the port checks below ignore case: "USB001" becomes
                    // "usb001" and "COM1" becomes "com1".
                    var port = printer["PortName"]?.ToString()?.ToLowerInvariant();

                    if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(port))
                    {
                        continue;
                    }

                    bool isVirtual = VirtualPrinterKeywords.Any(v => name.ToLowerInvariant().Contains(v));
                    if (isVirtual)
                    {
                        continue;
                    }

                    // With the default All, neither port check applies and every remaining
                    // physical printer is returned.
                    if (connectionType == PrinterConnectionType.UsbOnly && !port.Contains("usb"))
                    {
                        continue;
                    }

                    if (connectionType == PrinterConnectionType.SerialOnly && !port.Contains("com"))
                    {
                        continue;
                    }

                    printers.Add(name);
                }
            }

            return printers;
        }
    }
}
