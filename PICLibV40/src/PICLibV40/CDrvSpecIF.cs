/*
 * Exposes the capabilities of a native CDrvSpec as display-name lists and name-to-ID translations.
 * Assigning DrvSpec stores the pointer, attaches this object as an observer to a subject embedded
 * in the native spec, and calls Notify. Notify rebuilds the nine cached lists through its Set…List
 * helpers. Every list property and To…ID/To…Name method reads only those caches by linear search.
 * A miss returns 0 or "", so the results reflect the spec as of the last Notify.
 */
namespace PICLibV40
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// CDrvSpecに関する情報をインターフェースするクラス。
	/// このオブジェクトが情報提供するクラスから生成される。
	/// </summary>
	public unsafe partial class CDrvSpecIF : IObserver, IDisposable
	{
		/// <summary>
		/// Base entry holding an enable flag and a driver ID. The subclasses below add a name, then
		/// source attributes, inkset data or width and height.
		/// </summary>
		public class CDrvSpecData
		{
			public bool Enable { get { return m_bEnable; } set { m_bEnable = value; } }

			public int ID { get { return m_lID; } set { m_lID = value; } }

			private bool m_bEnable;
			private int m_lID;
		}

		public class CDrvSpecStrData : CDrvSpecData
		{
			public string Name { get { return m_Name; } set { m_Name = value; } }

			private string m_Name;
		}

		public class CDrvSpecSourceData : CDrvSpecStrData
		{
			public int Attribute { get { return m_lAttribute; } set { m_lAttribute = value; } }

			public int Enlarge { get { return m_lEnlarge; } set { m_lEnlarge = value; } }

			private int m_lAttribute;
			private int m_lEnlarge;
		}

		public class CDrvSpecMediaData : CDrvSpecStrData
		{
			public int InksetID { get { return m_lInkset; } set { m_lInkset = value; } }

			public string InksetName { get { return m_InksetName; } set { m_InksetName = value; } }

			private int     m_lInkset;
			private string  m_InksetName;
		}

		public class CDrvSpecSizeData : CDrvSpecStrData
		{
			public int Width { get { return m_lWidth; } set { m_lWidth = value; } }

			public int Height { get { return m_lHeight; } set { m_lHeight = value; } }

			private int     m_lWidth;
			private int     m_lHeight;
		}

		/// <summary>
		/// CDrvSpecを取り替える時に呼ぶ必要あり
		/// </summary>
		public CDrvSpec* DrvSpec
		{
			// The observer subject sits 18008 bytes into the native CDrvSpec, so this offset must
			// match the native layout. Notify runs immediately so the caches match the new spec at
			// once.
			set
			{
				m_pDrvSpec = value;
				Module1.AttachObserver((ObserverSubject*)((byte*)value + 18008), this);
				Notify();
			}
		}

		/// <summary>
		/// Distinct names in first-seen order. Sources that share a name but have different IDs
		/// appear only once.
		/// </summary>
		public List<string> SourceList
		{
			get
			{
				List<string> atsSource = new List<string>();
				foreach (CDrvSpecSourceData Source in m_SourceList)
				{
					if (!atsSource.Contains(Source.Name)) { atsSource.Add(Source.Name); }
				}

				return atsSource;
			}
		}

		/// <summary>
		/// The first entry whose name matches wins. The out values are zeroed first, so a miss
		/// yields ID 0, attribute 0 and enlarge 0.
		/// </summary>
		public int ToSourceID(string in_SourceName, out int out_lAttr, out int out_lEnlarge)
		{
			out_lAttr = 0;
			out_lEnlarge = 0;
			foreach (CDrvSpecSourceData temp in m_SourceList)
			{
				if (string.Compare(in_SourceName, temp.Name) == 0)
				{
					out_lAttr    = temp.Attribute;
					out_lEnlarge = temp.Enlarge;
					return temp.ID;
				}
			}
			return 0;
		}

		public string ToSourceName(int in_lSourceID)
		{
			// ID 0 short-circuits to "", so 0 acts as "no selection".
			if (in_lSourceID == 0) { return ""; }
			foreach (CDrvSpecSourceData temp in m_SourceList)
			{
				if (in_lSourceID == temp.ID)
				{
					return temp.Name;
				}
			}
			return "";
		}

		public List<string> MediaList
		{
			get
			{
				List<string> atsMedia = new List<string>();
				foreach (CDrvSpecMediaData temp in m_MediaList)
				{
					// A repeated name is normally dropped. For ID 399 it is instead added as "Name
					// - Inkset". For example, entries (A, 399, X) and (A, 399, Y) give "A" and "A
					// - Y".
					if (!atsMedia.Contains(temp.Name)) { atsMedia.Add(temp.Name); }
					else if (temp.ID == 399) { atsMedia.Add(temp.Name + " - " + temp.InksetName); }
				}
				return atsMedia;
			}
		}

		public List<string> GetInksetList(string in_MediaName)
		{
			List<string> atsInkset = new List<string>();
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				if ((string.Compare(in_MediaName, temp.Name) == 0) && (!atsInkset.Contains(temp.InksetName))) { atsInkset.Add(temp.InksetName); }
			}
			return atsInkset;
		}

		public int ToMediaID(string in_MediaName, string in_InksetName)
		{
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				// A plain name match is checked first, and the "Name - Inkset" form matches only
				// ID 399 entries. Either path returns the entry's own ID, so both forms of an ID
				// 399 media give 399.
				if (string.Compare(in_MediaName, temp.Name) == 0) { return temp.ID; }
				else if ((temp.ID == 399) && (string.Compare(in_MediaName, temp.Name + " - " + temp.InksetName) == 0)) { return temp.ID; }
			}
			return 0;
		}

		public string ToMediaName(int in_lMediaID)
		{
			if (in_lMediaID == 0) { return ""; }
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				if (in_lMediaID == temp.ID)
				{
					return temp.Name;
				}
			}
			return "";
		}

		/// <summary>
		/// The first entry with this media ID wins. When several inksets share an ID, such as 399,
		/// the first entry's inkset is returned.
		/// </summary>
		public string ToInksetNameFromMediaID(int in_lMediaID)
		{
			if (in_lMediaID == 0) { return ""; }
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				if (in_lMediaID == temp.ID)
				{
					return temp.InksetName;
				}
			}
			return "";
		}

		/// <summary>
		/// Searches inksets across all media and returns the first match.
		/// </summary>
		public int ToInksetID(string in_InksetName)
		{
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				if (string.Compare(in_InksetName, temp.InksetName) == 0)
				{
					return temp.InksetID;
				}
			}
			return 0;
		}

		public string ToInksetName(int in_lInksetID)
		{
			if (in_lInksetID == 0) { return ""; }
			foreach (CDrvSpecMediaData temp in m_MediaList)
			{
				if (in_lInksetID == temp.InksetID)
				{
					return temp.InksetName;
				}
			}
			return "";
		}

		/// <summary>
		/// Any non-zero native result means true.
		/// </summary>
		public bool IsInksetAutoSelect()
		{
			return Module1.GetSupportMultiPurposeMedia(m_pDrvSpec) != 0;
		}

		/// <summary>
		/// Quality, color and auto-cut share the generic ToStringList, ToID and ToName helpers.
		/// </summary>
		public List<string> QualityList { get { return ToStringList(m_QualityList); } }

		public int ToQualityID(string in_QualityName)    { return ToID(in_QualityName, m_QualityList); }
		public string ToQualityName(int in_lQualityID) { return ToName(in_lQualityID, m_QualityList); }

		public List<string> ColorList { get { return ToStringList(m_ColorList); } }

		public int ToColorID(string in_ColorName)    { return ToID(in_ColorName, m_ColorList); }
		public string ToColorName(int in_lColorID) { return ToName(in_lColorID, m_ColorList); }

		/// <summary>
		/// Distinct IDs in first-seen order; no names are kept for this list.
		/// </summary>
		public List<int> ColorManagementExList
		{
			get
			{
				List<int> atsColorManagementEx = new List<int>();
				foreach (CDrvSpecData ColorManagementEx in m_ColorManagementExList)
				{
					if (!atsColorManagementEx.Contains(ColorManagementEx.ID)) { atsColorManagementEx.Add(ColorManagementEx.ID); }
				}
				return atsColorManagementEx;
			}
		}

		public List<string> PageSizeList
		{
			get
			{
				List<string> atsPageSize = new List<string>();
				foreach (CDrvSpecSizeData PageSize in m_PageSizeList)
				{
					if (!atsPageSize.Contains(PageSize.Name)) { atsPageSize.Add(PageSize.Name); }
				}
				return atsPageSize;
			}
		}

		public int ToPageSizeID(string in_PageSizeName)
		{
			foreach (CDrvSpecSizeData temp in m_PageSizeList)
			{
				if (string.Compare(in_PageSizeName, temp.Name) == 0)
				{
					return temp.ID;
				}
			}
			return 0;
		}

		/// <summary>
		/// Same lookup as the shorter overload, and it also reports the entry's Enable flag. A miss
		/// leaves the outputs at 0, 0 and false.
		/// </summary>
		public string ToPageSizeName(int in_lPageSizeID, out int out_lHeight, out int out_lWidth, out bool out_bEnable)
		{
			out_lHeight = 0;
			out_lWidth  = 0;
			out_bEnable = false;
			foreach (CDrvSpecSizeData temp in m_PageSizeList)
			{
				if (in_lPageSizeID == temp.ID)
				{
					out_lHeight = temp.Height;
					out_lWidth  = temp.Width;
					out_bEnable = temp.Enable;
					return temp.Name;
				}
			}
			return "";
		}

		public string ToPageSizeName(int in_lPageSizeID, out int out_lHeight, out int out_lWidth)
		{
			out_lHeight = 0;
			out_lWidth  = 0;
			foreach (CDrvSpecSizeData temp in m_PageSizeList)
			{
				if (in_lPageSizeID == temp.ID)
				{
					out_lHeight = temp.Height;
					out_lWidth  = temp.Width;
					return temp.Name;
				}
			}
			return "";
		}

		/// <summary>
		/// Not de-duplicated, unlike PageSizeList. It skips ID 256 and any size wider than the
		/// roll. For example, a roll width of 610 keeps a 610-wide size but drops a 611-wide one.
		/// </summary>
		public List<string> ToPageSizeListFromRollWidth(int in_lRollWidth)
		{
			List<string> atsPageSize = new List<string>();
			foreach (CDrvSpecSizeData PageSize in m_PageSizeList)
			{
				if ((PageSize.ID != 256) && (PageSize.Width <= in_lRollWidth)) { atsPageSize.Add(PageSize.Name); }
			}
			return atsPageSize;
		}

		public List<string> RollSizeList
		{
			get
			{
				List<string> atsRollSize = new List<string>();
				foreach (CDrvSpecSizeData RollSize in m_RollSizeList)
				{
					if (!atsRollSize.Contains(RollSize.Name)) { atsRollSize.Add(RollSize.Name); }
				}
				return atsRollSize;
			}
		}

		public int ToRollSizeID(string in_RollSizeName)
		{
			foreach (CDrvSpecSizeData temp in m_RollSizeList)
			{
				if (string.Compare(in_RollSizeName, temp.Name) == 0)
				{
					return temp.ID;
				}
			}
			return 0;
		}

		public List<string> AutoCutList { get { return ToStringList(m_AutoCutList); } }

		public int ToAutoCutID(string in_AutoCutName)    { return ToID(in_AutoCutName, m_AutoCutList); }
		public string ToAutoCutName(int in_lAutoCutID) { return ToName(in_lAutoCutID, m_AutoCutList); }

		public List<int> ReduceEnlargeList
		{
			get
			{
				List<int> atsReduceEnlarge = new List<int>();
				foreach (CDrvSpecData ReduceEnlarge in m_ReduceEnlargeList)
				{
					if (!atsReduceEnlarge.Contains(ReduceEnlarge.ID)) { atsReduceEnlarge.Add(ReduceEnlarge.ID); }
				}
				return atsReduceEnlarge;
			}
		}

		/// <summary>
		/// Any non-zero native result means the roll width supports borderless printing.
		/// </summary>
		public bool IsSupportRollBorderless(int in_lRollWidthID)
		{
			return Module1.SpotRollBorderless(m_pDrvSpec, in_lRollWidthID) != 0;
		}

		public bool IsSupportPaperBorderless(int in_lPaperID)
		{
			return Module1.SpotPaperBorderless(m_pDrvSpec, in_lPaperID) != 0;
		}

		/// <summary>
		/// Refreshes every cached list from the current spec in a fixed order.
		/// </summary>
		public virtual void Notify()
		{
			SetSourceList();
			SetMediaList();
			SetQualityList();
			SetColorList();
			SetColorManagementExList();
			SetPageSizeList();
			SetRollSizeList();
			SetReduceEnlargeList();
			SetAutoCutList();
		}

		/// <summary>
		/// Both branches call empty helpers, so the native spec is not freed here.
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

		/// <summary>
		/// De-duplicates by name and keeps first-seen order.
		/// </summary>
		private static List<string> ToStringList(List<CDrvSpecStrData> in_DataList)
		{
			List<string> atsStr = new List<string>();
			foreach (CDrvSpecStrData DataStr in in_DataList)
			{
				if (!atsStr.Contains(DataStr.Name)) { atsStr.Add(DataStr.Name); }
			}
			return atsStr;
		}

		/// <summary>
		/// The first name match wins, and a miss returns 0.
		/// </summary>
		private static int ToID(string in_Name, List<CDrvSpecStrData> in_DataList)
		{
			foreach (CDrvSpecStrData temp in in_DataList)
			{
				if (string.Compare(in_Name, temp.Name) == 0)
				{
					return temp.ID;
				}
			}
			return 0;
		}

		/// <summary>
		/// Unlike ToSourceName, ID 0 is not short-circuited, so an entry with ID 0 would still be
		/// found.
		/// </summary>
		private static string ToName(int in_lId, List<CDrvSpecStrData> in_DataList)
		{
			foreach (CDrvSpecStrData temp in in_DataList)
			{
				if (in_lId == temp.ID)
				{
					return temp.Name;
				}
			}
			return "";
		}

		private List<CDrvSpecSourceData> m_SourceList;
		private List<CDrvSpecMediaData> m_MediaList;
		private List<CDrvSpecStrData> m_QualityList;
		private List<CDrvSpecStrData> m_ColorList;
		private List<CDrvSpecData> m_ColorManagementExList;
		private List<CDrvSpecSizeData> m_PageSizeList;
		private List<CDrvSpecSizeData> m_RollSizeList;
		private List<CDrvSpecData> m_ReduceEnlargeList;
		private List<CDrvSpecStrData> m_AutoCutList;

		private CDrvSpec* m_pDrvSpec;
	}
}
