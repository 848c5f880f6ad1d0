/*
 * Copies each native spec list into a managed list of data objects. Every Set…List method passes
 * ReadList a list selector and a converter, and ReadList asks the native side for items by index
 * until it reports none. ToRollSizeName searches the stored roll-size list, so it sees only what
 * the last SetRollSizeList read. All calls here share the native pointer m_pDrvSpec.
 */
namespace PICLibV40
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The half of CDrvSpecIF that reads the native CDrvSpec: Notify refills the lists from it.
	/// </summary>
	public unsafe partial class CDrvSpecIF
	{
		/// <summary>
		/// Sizes in tenths of a millimetre, height first; returns 0 on success.
		/// </summary>
		public int GetUserDefinedPaperSizeRange(ref int out_lMinHeight, ref int out_lMinWidth, ref int out_lMaxHeight, ref int out_lMaxWidth)
		{
			// The native return code is passed through unchanged, and the native call writes all
			// four sizes.
			return Module1.GetUserDefinedPaperSizeRange(m_pDrvSpec, out out_lMinHeight, out out_lMinWidth, out out_lMaxHeight, out out_lMaxWidth);
		}

		/// <summary>
		/// The width stays 0, and the name empty, when the ID is not found.
		/// </summary>
		public string ToRollSizeName(int in_lRollSizeID, ref int out_lWidth)
		{
			// Reset first, so a miss leaves 0 rather than the caller's old value.
			out_lWidth = 0;
			// The first matching ID wins, so later entries with the same ID are never reached.
			foreach (CDrvSpecSizeData temp in m_RollSizeList)
			{
				if (in_lRollSizeID == temp.ID)
				{
					out_lWidth = temp.Width;
					return temp.Name;
				}
			}
			return "";
		}

		private void SetSourceList()
		{
			// Enable comes as a native integer, and any nonzero value counts as enabled.
			m_SourceList = ReadList(SpecList.Source, item => new CDrvSpecSourceData { ID = item.ID, Enable = item.Enable != 0, Name = CLIString.ToCLI(item.Name), Attribute = item.Attribute, Enlarge = item.Enlarge });
		}

		private void SetMediaList()
		{
			m_MediaList = ReadList(SpecList.Media, item => new CDrvSpecMediaData { ID = item.ID, Enable = item.Enable != 0, Name = CLIString.ToCLI(item.Name), InksetID = item.Inkset, InksetName = CLIString.ToCLI(item.InksetName) });
		}

		private void SetQualityList()           { m_QualityList = ReadList(SpecList.Quality, ToStrData); }
		private void SetColorList()             { m_ColorList = ReadList(SpecList.Color, ToStrData); }
		private void SetColorManagementExList() { m_ColorManagementExList = ReadList(SpecList.ColorManagementEx, ToData); }
		/// <summary>
		/// Page and roll sizes share one converter, which copies height and width unchanged.
		/// </summary>
		private void SetPageSizeList()          { m_PageSizeList = ReadList(SpecList.PageSize, ToSizeData); }
		private void SetRollSizeList()          { m_RollSizeList = ReadList(SpecList.RollSize, ToSizeData); }
		private void SetReduceEnlargeList()     { m_ReduceEnlargeList = ReadList(SpecList.ReduceEnlarge, ToData); }
		private void SetAutoCutList()           { m_AutoCutList = ReadList(SpecList.AutoCut, ToStrData); }

		private List<T> ReadList<T>(SpecList in_List, Func<SpecItem, T> in_ToData)
		{
			List<T> atList = new List<T>();
			SpecItem item;
			// Index i counts up from 0, and a zero return from GetSpecItem ends the loop. An empty
			// native list therefore gives an empty list, never null, and each call builds a new
			// list.
			for (int i = 0; Module1.GetSpecItem(m_pDrvSpec, in_List, i, out item) != 0; i++) { atList.Add(in_ToData(item)); }
			return atList;
		}

		private static CDrvSpecData ToData(SpecItem in_Item) { return new CDrvSpecData { ID = in_Item.ID, Enable = in_Item.Enable != 0 }; }

		private static CDrvSpecStrData ToStrData(SpecItem in_Item)
		{
			return new CDrvSpecStrData { ID = in_Item.ID, Enable = in_Item.Enable != 0, Name = CLIString.ToCLI(in_Item.Name) };
		}

		private static CDrvSpecSizeData ToSizeData(SpecItem in_Item)
		{
			return new CDrvSpecSizeData { ID = in_Item.ID, Enable = in_Item.Enable != 0, Name = CLIString.ToCLI(in_Item.Name), Height = in_Item.Height, Width = in_Item.Width };
		}
	}
}
