/*
 * Gives each UnitType its localized display text and builds the millimeter and inch pairs, in that
 * order, as a list for display.
 */
using System;
using System.Collections.Generic;

namespace CalroVik.Models
{
	static class UnitTypeEnumExtention
	{
		/// <summary>
		/// Any value other than Millimeter or Inch throws, so a new enum member needs its own case
		/// here.
		/// </summary>
		public static string GetString(this UnitType enumValue)
		{
			switch (enumValue)
			{
				case UnitType.Millimeter:
					return Properties.Resources.IDS_Unit_Millimeter;
				case UnitType.Inch:
					return Properties.Resources.IDS_Unit_Inch;
				default:
					throw new NotImplementedException("Invalid UnitType Enum Value!");
			}
		}

		/// <summary>
		/// Returns a new list on each call, so a caller can change it without affecting other
		/// callers.
		/// </summary>
		public static List<KeyValuePair<UnitType, string>> GetKeyValuePairs()
		{
			return new List<KeyValuePair<UnitType, string>>()
			{
				new KeyValuePair<UnitType, string>(UnitType.Millimeter, UnitTypeEnumExtention.GetString(UnitType.Millimeter)),
				new KeyValuePair<UnitType, string>(UnitType.Inch,       UnitTypeEnumExtention.GetString(UnitType.Inch)),
			};
		}
	}
}
