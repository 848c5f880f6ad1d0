// Stand-in for the model data inside the printer-driver SDK: the one large-format printer model that the
// stand-in simulates. Ids are those the program names; names and sizes are plain, made up for the stand-in.
// Sizes are in tenths of a millimetre, page sizes portrait.

internal static class PrinterModel
{
	public const int Roll = 1, SheetFeeder = 2, Sheet = 4;
	public const int UserDefinedSize = 256;
	/// <summary>Left and right margin together, taken off a roll's width unless printing without margins.</summary>
	public const int RollMargin = 60;
	public const int MinUserHeight = 1270, MinUserWidth = 890, MaxUserHeight = 150000, MaxUserWidth = 9144;

	public static readonly (int Id, string Name, int Attribute, int Feed)[] Sources =
	{
		(530, "Roll Paper 1", 12, Roll), (532, "Roll Paper 2", 12, Roll), (7, "Sheet Feeder", 1, SheetFeeder), (4, "Sheet", 2, Sheet),
	};

	public static readonly string[] Inksets = { "", "Photo Black", "Matte Black" };

	/// <summary>Feeds: the sources that take the media. Quality: the best quality id it prints at.</summary>
	public static readonly (int Id, string Name, int Inkset, int Feeds, int Quality, bool LineDrawing)[] Media =
	{
		(1, "Plain Paper", 2, 7, 3, false), (332, "Plain Paper (Line Drawing)", 2, 7, 3, true),
		(391, "Bond Paper", 2, 1, 3, false), (392, "Bond Paper (Line Drawing)", 2, 1, 3, true),
		(393, "Coated Paper", 2, 5, 4, false), (424, "Coated Paper (Line Drawing)", 2, 5, 4, true),
		(330, "Tracing Paper", 2, 5, 3, false), (334, "Tracing Paper (Line Drawing)", 2, 5, 3, true),
		(422, "Bright White Bond Paper", 2, 1, 3, false), (423, "Bright White Bond Paper (Line Drawing)", 2, 1, 3, true),
		(306, "Economy Bond Paper", 2, 1, 3, false), (274, "Recycled Paper", 2, 7, 3, false),
		(318, "Heavy Bond Paper", 2, 1, 3, false), (327, "Translucent Bond Paper", 2, 1, 3, false),
		(333, "Matte Film", 2, 5, 4, false), (394, "Drafting Film", 2, 1, 3, false),
		(425, "Vellum", 2, 5, 3, false), (436, "Blueprint Paper", 2, 1, 3, false),
		(283, "Glossy Photo Paper", 1, 7, 4, false),
		(399, "Custom Paper", 1, 7, 4, false), (399, "Custom Paper", 2, 7, 4, false),
	};

	public static readonly (int Id, string Name, int X, int Y)[] Qualities =
	{
		(1, "Speed", 360, 360), (2, "Standard", 720, 720), (3, "Fine", 1200, 1200), (4, "Max Quality", 2400, 1200),
	};

	public static readonly (int Id, string Name)[] Colors = { (1, "Color"), (2, "Black"), (5, "Black (Bi-Level)") };

	/// <summary>Colour-management modes; line-drawing media take only auto and CAD.</summary>
	public static readonly int[] ColorModes = { 1, 5, 11, 12, 13, 14 };
	public static readonly int[] LineDrawingColorModes = { 5, 14 };

	public static readonly (int Id, string Name, int Width, int Height, int Feeds)[] PageSizes =
	{
		(9, "A4", 2100, 2970, 7), (1, "Letter", 2159, 2794, 7), (8, "A3", 2970, 4200, 7), (12, "B4", 2570, 3640, 7),
		(3, "Tabloid", 2794, 4318, 7), (66, "A2", 4200, 5940, 5), (301, "B2", 5150, 7280, 5), (302, "A1", 5940, 8410, 5),
		(303, "B1", 7280, 10300, 5), (304, "A0", 8410, 11890, 5), (UserDefinedSize, "User Defined", 0, 0, 7),
	};

	/// <summary>Width: the paper's full width.</summary>
	public static readonly (int Id, string Name, int Width, bool Borderless)[] RollSizes =
	{
		(1, "594 mm (A1)", 5940, true), (2, "420 mm (A2)", 4200, false), (3, "841 mm (A0)", 8410, true),
		(4, "24 in (610 mm)", 6096, true), (5, "36 in (914 mm)", 9144, true), (6, "728 mm (B1)", 7280, true),
		(7, "515 mm (B2)", 5150, true), (8, "17 in (432 mm)", 4318, true), (9, "297 mm (A3)", 2970, false),
	};

	/// <summary>Fit types: off, fit to page, fit to the roll's short or long side (the last two on rolls only).</summary>
	public static readonly int[] RollFitTypes = { 0, 1, 3, 4 };
	public static readonly int[] SheetFitTypes = { 0, 1 };

	public static readonly (int Id, string Name)[] AutoCuts = { (1, "Off"), (2, "Single Cut"), (3, "Double Cut"), (6, "Normal Cut") };

	public static readonly DriverSettings Defaults = new DriverSettings
	{
		Copies = 1, Orientation = 1, Source = 530, Media = 1, Quality = 2, Color = 1, ColorManagementEx = 1, PageSize = 9,
		AutoCut = 6, AutoRotate = 1, PageLine = 1, Preview = 1,
	};
}
