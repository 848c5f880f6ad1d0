namespace PICLibV40
{
	/// <summary>
	/// The printer's status as last read by UpdateStatus: what is loaded on each roll and in the sheet
	/// feeder, and which options are fitted. Widths and heights are in tenths of a millimetre.
	/// </summary>
	public unsafe class CPrnStatusIF
	{
		/// <summary>
		/// Codes above PRNSTS_SYSERR come from a printer that answered; -1 means it did not.
		/// </summary>
		public enum StatusCodeValue
		{
			PRNSTS_SYSERR,
			PRNSTS_OPTIONERR_ROLLSHEET,
			PRNSTS_COVEROPEN_ROLLSHEET,
		}

		public CDrvSpec* DrvSpec
		{
			set { m_pDrvSpec = value; }
		}

		public void UpdateStatus() { Module1.GetPrinterStatus(m_pDrvSpec, out m_Status); }

		public StatusCodeValue StatusCode { get { return (StatusCodeValue)m_Status.StatusCode; } }
		public int ActiveRoll     { get { return m_Status.ActiveRoll; } }
		public int MediaID        { get { return m_Status.MediaID; } }
		public int MediaID2       { get { return m_Status.MediaID2; } }
		public int PaperWidth     { get { return m_Status.PaperWidth; } }
		public int PaperWidth2    { get { return m_Status.PaperWidth2; } }
		public int PaperSizeID    { get { return m_Status.PaperSizeID; } }
		public int AsfMediaID     { get { return m_Status.AsfMediaID; } }
		public int AsfPaperWidth  { get { return m_Status.AsfPaperWidth; } }
		public int AsfPaperHeight { get { return m_Status.AsfPaperHeight; } }
		public bool PSOption      { get { return m_Status.PSOption != 0; } }
		public bool Winder        { get { return m_Status.Winder != 0; } }

		private PrinterStatus m_Status;
		private CDrvSpec* m_pDrvSpec;
	}
}
