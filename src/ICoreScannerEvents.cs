/*
 * Exposes the sink's callbacks as .NET events, so handlers subscribe with += instead of
 * implementing the sink.
 */
using System.Runtime.InteropServices;

[ComEventInterface(typeof(ICoreScannerEventSink), typeof(ICoreScannerEventSink))]
[TypeIdentifier("db07b9fc-18b0-4b55-9a44-31d2c2f87875", "CoreScanner._ICoreScannerEvents_Event")]
public interface ICoreScannerEvents
{
    event BarcodeEventHandler BarcodeEvent;

    event PnpEventHandler PNPEvent;

    event ScanRmdEventHandler ScanRMDEvent;
}
