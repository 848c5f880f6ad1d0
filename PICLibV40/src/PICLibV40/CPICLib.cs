namespace PICLibV40
{
	using System;

	/// <summary>
	/// Entry point of the library: owns the native driver spec and setting objects and the interface
	/// objects over them, and binds them to a printer.
	/// </summary>
	public unsafe class CPICLib : IDisposable
	{
		public CDrvSpecIF DrvSpecIF { get { return m_DrvSpecIF; } }
		public CDrvSettingIF DrvSettingIF { get { return m_DrvSettingIF; } }
		public CPrnStatusIF PrnStatusIF { get { return m_PrnStatusIF; } }

		/// <summary>
		/// Creates the native objects and hands them to the interface objects; called once, before the
		/// rest.
		/// </summary>
		public bool InitializeLibrary()
		{
			Module1.NewDrvObjects(out m_pDrvSpec, out m_pDrvSetting);
			m_DrvSpecIF.DrvSpec = m_pDrvSpec;
			m_DrvSettingIF.DrvSetting = m_pDrvSetting;
			m_PrnStatusIF.DrvSpec = m_pDrvSpec;
			return true;
		}

		/// <summary>
		/// Binds to the printer with the driver's defaults; false when it has no supported driver.
		/// </summary>
		public bool Init(string in_PrinterName) { return Module1.Init(m_pDrvSetting, in_PrinterName) == 0; }

		/// <summary>
		/// The printer's driver name, or an empty string.
		/// </summary>
		public string GetDeviceID(string in_PrinterName) { return Module1.GetDeviceID(in_PrinterName); }

		public byte[] GetDevMode()
		{
			byte[] devMode = new byte[Module1.GetDevMode(m_pDrvSetting, null, 0)];
			fixed (byte* p = devMode) { Module1.GetDevMode(m_pDrvSetting, p, devMode.Length); }
			return devMode;
		}

		public bool ApplyUserDefaultDevMode() { return Module1.ApplyUserDefault(m_pDrvSetting) == 0; }

		public PrintingInf GetPrintingInf()
		{
			PrintingInf inf;
			Module1.GetPrintingInf(m_pDrvSetting, out inf);
			return inf;
		}

		public void Dispose()
		{
			m_DrvSpecIF.Dispose();
			m_DrvSettingIF.Dispose();
			if (m_pDrvSpec != null) { Module1.DeleteDrvObjects(m_pDrvSpec, m_pDrvSetting); }
			m_pDrvSpec = null;
			m_pDrvSetting = null;
		}

		private CDrvSpecIF m_DrvSpecIF = new CDrvSpecIF();
		private CDrvSettingIF m_DrvSettingIF = new CDrvSettingIF();
		private CPrnStatusIF m_PrnStatusIF = new CPrnStatusIF();
		private CDrvSpec* m_pDrvSpec;
		private CDrvSetting* m_pDrvSetting;
	}
}
