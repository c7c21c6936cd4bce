namespace Virtual_UART_Client
{
	/// <summary>
	/// Control characters of the UART frames: CR LF ends a text line, DEL selects record mode.
	/// </summary>
	static class Constants
	{
		public const byte chLF = 0x0A;
		public const byte chCR = 0x0D;
		public const byte chDEL = 0x7F;
	}
}
