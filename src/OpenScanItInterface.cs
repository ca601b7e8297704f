/*
 * Contract to open a scanner with a scan type and purpose, open an anonymous scanner, or close the
 * application.
 */
namespace BrameBex
{
    public interface OpenScanItInterface
    {
        void OpenScanner(Enumerations.CameraScanType scanType, Enumerations.ScanPurpose scanPurpose);
        void CloseApplication();
        void OpenScannerScanItAnonymous(Enumerations.CameraScanType scanType);
    }
}
