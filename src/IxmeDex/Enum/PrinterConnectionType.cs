/*
 * Filter choices for which printers to include: all of them, USB only or serial only.
 */
namespace IxmeDex.Enum
{
    public enum PrinterConnectionType
    {
        All,
        UsbOnly,
        SerialOnly
    }
}
