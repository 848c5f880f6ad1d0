/*
 * Wraps a native CDrvSetting pointer and forwards each print-setting read and write to a Module1
 * function that takes that pointer. The pointer must be assigned through DrvSetting before any
 * other member is used, because every accessor passes m_pDrvSetting without a null check. Boolean
 * settings are encoded for native code as 1 for false and 2 for true, except SetNoMargin, which
 * sends 0 or 1. Both dispose paths call empty helpers, so this class never frees the pointed-to
 * setting.
 */
namespace PICLibV40
{
	using System;

	/// <summary>
	/// CDrvSettingのインターフェース
	/// 印刷条件を実際のプリンタドライバに反映させる
	/// </summary>
	public unsafe class CDrvSettingIF : IDisposable
	{
		/// <summary>
		/// Write-only, and the pointer is stored as given. Assigning a new pointer redirects every
		/// later call to that object.
		/// </summary>
		public CDrvSetting* DrvSetting
		{
			set
			{
				m_pDrvSetting = value;
			}
		}

		public int Copies
		{
			get { return Module1.GetCopies(m_pDrvSetting); }
			set {        Module1.SetCopies(m_pDrvSetting, value); }
		}

		public int Orientation
		{
			get { return Module1.GetOrientation(m_pDrvSetting); }
			set {        Module1.SetOrientation(m_pDrvSetting, value); }
		}

		public int SourceID
		{
			get { return Module1.GetSource(m_pDrvSetting); }
			set { Module1.SetSource(m_pDrvSetting, value); }
		}

		public int MediaID
		{
			get { return Module1.GetMedia(m_pDrvSetting); }
			set { Module1.SetMedia(m_pDrvSetting, value); }
		}

		public int QualityID
		{
			get { return Module1.GetQuality(m_pDrvSetting); }
			set { Module1.SetQuality(m_pDrvSetting, value); }
		}

		public int Color
		{
			get { return Module1.GetColor(m_pDrvSetting); }
			set { Module1.SetColor(m_pDrvSetting, value); }
		}

		public int ColorManagementEx
		{
			get { return Module1.GetColorManagementEx(m_pDrvSetting); }
			set
			{
				long lResult;

				// The requested value is tried first, and a non-zero result counts as a rejection.
				// The setter then falls back to 1 and, if that is rejected too, to 5. It never
				// reports failure to the caller.
				lResult = Module1.SetColorManagementEx(m_pDrvSetting, value);
				if (lResult != 0)
				{
					lResult = Module1.SetColorManagementEx(m_pDrvSetting, 1);
					if (lResult != 0)
					{
						//ここに来ることはないはず。
						Module1.SetColorManagementEx(m_pDrvSetting, 5);
					}
				}
			}
		}

		public int PageSizeID
		{
			get { return Module1.GetPageSize(m_pDrvSetting); }
			set { Module1.SetPageSize(m_pDrvSetting, value); }
		}
		/// <summary>
		/// Returns the native result code unchanged.
		/// </summary>
		public int SetPageSize(int in_lHeight, int in_lWidth) { return Module1.SetPageSize(m_pDrvSetting, in_lHeight, in_lWidth); }

		public int SetNoMargin(bool in_bNoMargin, int in_lTrim)
		{
			// Unlike the 1/2 encoding used by AutoRotate, PageLine and Preview, the no-margin flag
			// is sent as 0 or 1.
			int lValue = 0;
			if (in_bNoMargin) lValue = 1;
			return Module1.SetNoMargin(m_pDrvSetting, lValue, in_lTrim);
		}

		public int AutoCut
		{
			get { return Module1.GetAutoCut(m_pDrvSetting); }
			set {        Module1.SetAutoCut(m_pDrvSetting, value); }
		}

		public int SetReduceEnlarge(int in_lFitType, int in_lSizeID)
		{
			return Module1.SetReduceEnlarge(m_pDrvSetting, in_lFitType, in_lSizeID);
		}

		public bool AutoRotate
		{
			set
			{
				// true sends 2 and false sends 1. For example, AutoRotate = false calls
				// SetAutoRotate with 1.
				int iValue = 2;
				if (!value) iValue = 1;
				Module1.SetAutoRotate(m_pDrvSetting, iValue);
			}
		}

		public bool PageLine
		{
			set
			{
				int iValue = 2;
				if (!value) iValue = 1;
				Module1.SetPageLine(m_pDrvSetting, iValue);
			}
		}

		public bool Preview
		{
			// Reads true only when native code returns 2. Any other value, including 1 or 0, reads
			// as false.
			get { return Module1.GetPreview(m_pDrvSetting) == 2; }
			set
			{
				int iValue = 2;
				if (!value) iValue = 1;
				Module1.SetPreview(m_pDrvSetting, iValue);
			}
		}

		public int RollSizeID
		{
			// Write-only; there is no getter for the roll size.
			set { Module1.SetRollSize(m_pDrvSetting, value); }
		}

		public int HDDOption
		{
			get { return Module1.GetHDDOption(m_pDrvSetting); }
			set { Module1.SetHDDOption(m_pDrvSetting, value); }
		}

		public int RemoveUserDefinedPaperSize(int in_lID)
		{
			return Module1.RemoveUserDefinedPaperSize(m_pDrvSetting, in_lID);
		}

		public int SetToDriver()
		{
			return Module1.SetToDriver(m_pDrvSetting);
		}

		public int PrintDialog()
		{
			return Module1.PrintDialog(m_pDrvSetting);
		}

		/// <summary>
		/// Both branches call empty helpers, so disposing releases no native memory.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CLRDisposeNotFinalized();
			}
			else
			{
				CLRFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void CLRFinalize()
		{
		}

		private void CLRDisposeNotFinalized()
		{
		}

		private CDrvSetting* m_pDrvSetting;
	}
}
