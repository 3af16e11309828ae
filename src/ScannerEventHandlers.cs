/// <summary>
/// The handlers of ICoreScannerEvents, with the signature of ICoreScannerEventSink's methods.
/// </summary>
public delegate void BarcodeEventHandler(short eventType, ref string data);

public delegate void PnpEventHandler(short eventType, ref string data);

public delegate void ScanRmdEventHandler(short eventType, ref string data);
