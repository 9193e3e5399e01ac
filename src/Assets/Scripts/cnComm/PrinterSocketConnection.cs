namespace common
{
	public delegate void OnPrinterConnecting();
	public delegate void OnPrinterReceive(PrinterSocketConnection sender, int cmd);
}
