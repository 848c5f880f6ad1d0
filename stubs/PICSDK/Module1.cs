// Stand-in for the native printer-driver SDK that 002 was linked with, and for the printer behind it.
// It simulates the one model in PrinterModel: keeps what is set in unmanaged memory, checks it against the
// model's lists, tells the attached observer when the lists change, and builds a DEVMODE from the settings.
// PICSDK.ini beside this assembly says which print queues are printers of a supported driver and what each
// printer reports; it is read again on every look-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

public static unsafe class Module1
{
	private const int NoError = 0, Failed = 1;
	private static readonly Dictionary<string, IntPtr> AnsiNames = new Dictionary<string, IntPtr>();

	public static void NewDrvObjects(out CDrvSpec* spec, out CDrvSetting* setting)
	{
		spec = (CDrvSpec*)Marshal.AllocHGlobal(sizeof(CDrvSpec));
		*spec = default(CDrvSpec);
		setting = (CDrvSetting*)Marshal.AllocHGlobal(sizeof(CDrvSetting));
		*setting = default(CDrvSetting);
		setting->Spec = spec;
		spec->Current = &setting->Values;
	}

	public static void DeleteDrvObjects(CDrvSpec* spec, CDrvSetting* setting)
	{
		if (spec->Subject.Observer != IntPtr.Zero) { GCHandle.FromIntPtr(spec->Subject.Observer).Free(); }
		FreeBuffer(spec);
		FreeBuffer(setting);
	}

	public static void FreeBuffer(void* buffer) { Marshal.FreeHGlobal((IntPtr)buffer); }

	public static void __ExceptionPtrCopy(void* destination, void* source) { *(long*)destination = *(long*)source; }

	public static void __ExceptionPtrDestroy(void* target) { *(long*)target = 0; }

	public static void AttachObserver(ObserverSubject* subject, PICLibV40.IObserver observer)
	{
		if (subject->Observer != IntPtr.Zero) { GCHandle.FromIntPtr(subject->Observer).Free(); }
		subject->Observer = GCHandle.ToIntPtr(GCHandle.Alloc(observer));
	}

	/// <summary>
	/// Binds the objects to a printer the ini names, with the model's default settings; a queue it doesn't
	/// name leaves them unbound.
	/// </summary>
	public static int Init(CDrvSetting* setting, string printer)
	{
		bool known = GetDeviceID(printer).Length > 0;
		string name = known ? printer.Substring(0, Math.Min(printer.Length, 255)) : "";
		for (int i = 0; i <= name.Length; i++) { setting->Spec->Printer[i] = i < name.Length ? name[i] : '\0'; }
		setting->Values = PrinterModel.Defaults;
		setting->Spec->UserDefault = setting->Values;
		Changed(setting->Spec);
		return known ? NoError : Failed;
	}

	public static string GetDeviceID(string printer)
	{
		string driver;
		return ReadIni(printer).TryGetValue("Driver", out driver) ? driver : "";
	}

	public static int GetPrinterStatus(CDrvSpec* spec, out PrinterStatus status)
	{
		Dictionary<string, string> ini = ReadIni(new string(spec->Printer));
		status = new PrinterStatus
		{
			StatusCode = ini.ContainsKey("Status") ? Number(ini, "Status") : -1,
			ActiveRoll = Number(ini, "ActiveRoll"),
			MediaID = Number(ini, "Roll1Media"), PaperWidth = Number(ini, "Roll1Width"),
			MediaID2 = Number(ini, "Roll2Media"), PaperWidth2 = Number(ini, "Roll2Width"),
			AsfMediaID = Number(ini, "SheetFeederMedia"), PaperSizeID = Number(ini, "PaperSize"),
			AsfPaperWidth = Number(ini, "SheetFeederWidth"), AsfPaperHeight = Number(ini, "SheetFeederHeight"),
			PSOption = Number(ini, "PSOption"), Winder = Number(ini, "Winder"),
		};
		return status.StatusCode < 0 ? Failed : NoError;
	}

	public static int GetSpecItem(CDrvSpec* spec, SpecList list, int index, out SpecItem item)
	{
		List<SpecItem> items = Items(spec, list);
		item = index < items.Count ? items[index] : default(SpecItem);
		return index < items.Count ? 1 : 0;
	}

	public static int GetUserDefinedPaperSizeRange(CDrvSpec* spec, out int minHeight, out int minWidth, out int maxHeight, out int maxWidth)
	{
		bool bound = spec->Printer[0] != 0;
		minHeight = bound ? PrinterModel.MinUserHeight : 0;
		minWidth = bound ? PrinterModel.MinUserWidth : 0;
		maxHeight = bound ? PrinterModel.MaxUserHeight : 0;
		maxWidth = bound ? PrinterModel.MaxUserWidth : 0;
		return bound ? NoError : Failed;
	}

	public static int GetSupportMultiPurposeMedia(CDrvSpec* spec) { return spec->Printer[0] != 0 ? 1 : 0; }

	public static int SpotRollBorderless(CDrvSpec* spec, int rollSize)
	{
		return Items(spec, SpecList.RollSize).Any(x => x.ID == rollSize) && PrinterModel.RollSizes.First(x => x.Id == rollSize).Borderless ? 1 : 0;
	}

	/// <summary>A page can go without margins where its width is that of a roll that can.</summary>
	public static int SpotPaperBorderless(CDrvSpec* spec, int pageSize)
	{
		SpecItem page = Items(spec, SpecList.PageSize).FirstOrDefault(x => x.ID == pageSize);
		return PrinterModel.RollSizes.Any(x => x.Borderless && Math.Abs(x.Width - page.Width) <= 15) ? 1 : 0;
	}

	public static int GetCopies(CDrvSetting* setting) { return setting->Values.Copies; }
	public static void SetCopies(CDrvSetting* setting, int value) { if (value > 0) { setting->Values.Copies = value; } }
	public static int GetOrientation(CDrvSetting* setting) { return setting->Values.Orientation; }
	public static void SetOrientation(CDrvSetting* setting, int value) { if (value == 1 || value == 2) { setting->Values.Orientation = value; } }
	public static int GetSource(CDrvSetting* setting) { return setting->Values.Source; }
	public static void SetSource(CDrvSetting* setting, int value) { Select(setting, SpecList.Source, ref setting->Values.Source, value); }
	public static int GetMedia(CDrvSetting* setting) { return setting->Values.Media; }
	public static void SetMedia(CDrvSetting* setting, int value) { Select(setting, SpecList.Media, ref setting->Values.Media, value); }
	public static int GetQuality(CDrvSetting* setting) { return setting->Values.Quality; }
	public static void SetQuality(CDrvSetting* setting, int value) { Select(setting, SpecList.Quality, ref setting->Values.Quality, value); }
	public static int GetColor(CDrvSetting* setting) { return setting->Values.Color; }
	public static void SetColor(CDrvSetting* setting, int value) { Select(setting, SpecList.Color, ref setting->Values.Color, value); }
	public static int GetColorManagementEx(CDrvSetting* setting) { return setting->Values.ColorManagementEx; }
	public static int SetColorManagementEx(CDrvSetting* setting, int value) { return Select(setting, SpecList.ColorManagementEx, ref setting->Values.ColorManagementEx, value); }
	public static int GetPageSize(CDrvSetting* setting) { return setting->Values.PageSize; }
	public static int GetAutoCut(CDrvSetting* setting) { return setting->Values.AutoCut; }
	public static void SetAutoCut(CDrvSetting* setting, int value) { Select(setting, SpecList.AutoCut, ref setting->Values.AutoCut, value); }
	public static int GetHDDOption(CDrvSetting* setting) { return setting->Values.HDDOption; }
	public static void SetHDDOption(CDrvSetting* setting, int value) { setting->Values.HDDOption = value; }
	public static void SetAutoRotate(CDrvSetting* setting, int value) { if (value == 1 || value == 2) { setting->Values.AutoRotate = value; } }
	public static void SetPageLine(CDrvSetting* setting, int value) { if (value == 1 || value == 2) { setting->Values.PageLine = value; } }
	public static int GetPreview(CDrvSetting* setting) { return setting->Values.Preview; }
	public static void SetPreview(CDrvSetting* setting, int value) { if (value == 1 || value == 2) { setting->Values.Preview = value; } }

	/// <summary>Only a size that is enabled for the current source and roll is taken.</summary>
	public static int SetPageSize(CDrvSetting* setting, int id)
	{
		if (!Items(setting->Spec, SpecList.PageSize).Any(x => x.ID == id && x.Enable != 0)) { return Failed; }
		setting->Values.PageSize = id;
		return NoError;
	}

	/// <summary>Selects the user-defined size with these sides, height first, if they are in range.</summary>
	public static int SetPageSize(CDrvSetting* setting, int height, int width)
	{
		if (setting->Spec->Printer[0] == 0 || height < PrinterModel.MinUserHeight || height > PrinterModel.MaxUserHeight
			|| width < PrinterModel.MinUserWidth || width > PrinterModel.MaxUserWidth) { return Failed; }
		setting->Values.UserHeight = height;
		setting->Values.UserWidth = width;
		setting->Values.PageSize = PrinterModel.UserDefinedSize;
		Changed(setting->Spec);
		return NoError;
	}

	public static int RemoveUserDefinedPaperSize(CDrvSetting* setting, int id)
	{
		if (id != PrinterModel.UserDefinedSize) { return Failed; }
		setting->Values.UserHeight = setting->Values.UserWidth = 0;
		Changed(setting->Spec);
		return NoError;
	}

	/// <summary>Without margins a roll's whole width prints, so the roll widths change.</summary>
	public static int SetNoMargin(CDrvSetting* setting, int noMargin, int trim)
	{
		setting->Values.Trim = trim;
		if (setting->Values.NoMargin != noMargin) { setting->Values.NoMargin = noMargin; Changed(setting->Spec); }
		return NoError;
	}

	/// <summary>Roll size 0 means none chosen; a chosen roll disables the page sizes wider than it.</summary>
	public static void SetRollSize(CDrvSetting* setting, int id)
	{
		if (setting->Values.RollSize != id && (id == 0 || Items(setting->Spec, SpecList.RollSize).Any(x => x.ID == id)))
		{
			setting->Values.RollSize = id;
			Changed(setting->Spec);
		}
	}

	/// <summary>Fit to page needs a page size of the source, fit to a roll a roll size (or 0).</summary>
	public static int SetReduceEnlarge(CDrvSetting* setting, int fitType, int size)
	{
		CDrvSpec* spec = setting->Spec;
		if (!Items(spec, SpecList.ReduceEnlarge).Any(x => x.ID == fitType)
			|| (fitType == 1 && !Items(spec, SpecList.PageSize).Any(x => x.ID == size))
			|| (fitType > 1 && size != 0 && !Items(spec, SpecList.RollSize).Any(x => x.ID == size))) { return Failed; }
		setting->Values.FitType = fitType;
		setting->Values.FitSize = size;
		return NoError;
	}

	public static int SetToDriver(CDrvSetting* setting)
	{
		if (setting->Spec->Printer[0] == 0) { return Failed; }
		setting->Spec->UserDefault = setting->Values;
		return NoError;
	}

	public static int ApplyUserDefault(CDrvSetting* setting)
	{
		if (setting->Spec->Printer[0] == 0) { return Failed; }
		setting->Values = setting->Spec->UserDefault;
		Changed(setting->Spec);
		return NoError;
	}

	/// <summary>The stand-in has no dialog: the settings stay as they are.</summary>
	public static int PrintDialog(CDrvSetting* setting) { return NoError; }

	public static int GetPrintingInf(CDrvSetting* setting, out PrintingInf inf)
	{
		var quality = PrinterModel.Qualities.FirstOrDefault(x => x.Id == setting->Values.Quality);
		inf = new PrintingInf { xyRealResolution = new XYPair { x = quality.X, y = quality.Y } };
		return quality.Id != 0 ? NoError : Failed;
	}

	/// <summary>
	/// Writes a DEVMODEW (220 bytes) followed by the settings as driver-private bytes, and returns the whole
	/// size; with no buffer, or one too small, it only returns the size.
	/// </summary>
	public static int GetDevMode(CDrvSetting* setting, byte* devMode, int size)
	{
		const int PublicSize = 220;
		int total = PublicSize + sizeof(DriverSettings);
		if (devMode == null || size < total) { return total; }
		DriverSettings* v = &setting->Values;
		var page = PrinterModel.PageSizes.FirstOrDefault(x => x.Id == v->PageSize);
		bool user = v->PageSize == PrinterModel.UserDefinedSize;
		PrintingInf inf;
		GetPrintingInf(setting, out inf);
		string printer = new string(setting->Spec->Printer);
		for (int i = 0; i < total; i++) { devMode[i] = 0; }
		for (int i = 0; i < printer.Length && i < 31; i++) { ((char*)devMode)[i] = printer[i]; } // dmDeviceName
		*(short*)(devMode + 64) = 0x0401;                                                         // dmSpecVersion
		*(short*)(devMode + 68) = PublicSize;                                                     // dmSize
		*(short*)(devMode + 70) = (short)sizeof(DriverSettings);                                  // dmDriverExtra
		*(int*)(devMode + 72) = 0x02002F0F; // dmFields: orientation, paper size/length/width, copies, source, quality, colour, y resolution, media type
		*(short*)(devMode + 76) = (short)v->Orientation;                                          // dmOrientation
		*(short*)(devMode + 78) = (short)v->PageSize;                                             // dmPaperSize
		*(short*)(devMode + 80) = (short)Math.Min(user ? v->UserHeight : page.Height, short.MaxValue); // dmPaperLength
		*(short*)(devMode + 82) = (short)Math.Min(user ? v->UserWidth : page.Width, short.MaxValue);   // dmPaperWidth
		*(short*)(devMode + 86) = (short)v->Copies;                                               // dmCopies
		*(short*)(devMode + 88) = (short)v->Source;                                               // dmDefaultSource
		*(short*)(devMode + 90) = (short)inf.xyRealResolution.x;                                  // dmPrintQuality
		*(short*)(devMode + 92) = (short)(v->Color == 1 ? 2 : 1);                                 // dmColor: colour or monochrome
		*(short*)(devMode + 96) = (short)inf.xyRealResolution.y;                                  // dmYResolution
		*(int*)(devMode + 196) = v->Media;                                                        // dmMediaType
		*(DriverSettings*)(devMode + PublicSize) = *v;
		return total;
	}

	/// <summary>
	/// Sets a value that must be in its list; a new source or media then moves the settings that depend on
	/// it to ones the new lists hold, and the lists' observer is told.
	/// </summary>
	private static int Select(CDrvSetting* setting, SpecList list, ref int field, int value)
	{
		if (!Items(setting->Spec, list).Any(x => x.ID == value)) { return Failed; }
		if (field != value && (list == SpecList.Source || list == SpecList.Media))
		{
			field = value;
			DriverSettings* v = &setting->Values;
			Follow(setting->Spec, SpecList.Media, ref v->Media, false);
			Follow(setting->Spec, SpecList.Quality, ref v->Quality, true);
			Follow(setting->Spec, SpecList.ColorManagementEx, ref v->ColorManagementEx, false);
			Follow(setting->Spec, SpecList.PageSize, ref v->PageSize, false);
			Follow(setting->Spec, SpecList.ReduceEnlarge, ref v->FitType, false);
			Changed(setting->Spec);
		}
		field = value;
		return NoError;
	}

	private static void Follow(CDrvSpec* spec, SpecList list, ref int field, bool last)
	{
		List<SpecItem> items = Items(spec, list);
		int value = field;
		if (!items.Any(x => x.ID == value)) { field = last ? items.Last().ID : items.First().ID; }
	}

	private static void Changed(CDrvSpec* spec)
	{
		if (spec->Subject.Observer != IntPtr.Zero) { ((PICLibV40.IObserver)GCHandle.FromIntPtr(spec->Subject.Observer).Target).Notify(); }
	}

	/// <summary>
	/// The spec's list as the current settings make it: media by source, qualities and colour-management
	/// modes by media, page sizes by source (on a roll, enabled up to the chosen roll's width), roll widths
	/// less the margins unless printing without margins, and fitting to a roll on rolls only.
	/// </summary>
	private static List<SpecItem> Items(CDrvSpec* spec, SpecList list)
	{
		List<SpecItem> items = new List<SpecItem>();
		if (spec->Printer[0] == 0) { return items; }
		DriverSettings* v = spec->Current;
		int feed = PrinterModel.Sources.FirstOrDefault(x => x.Id == v->Source).Feed;
		var media = PrinterModel.Media.FirstOrDefault(x => x.Id == v->Media);
		int rollWidth = PrinterModel.RollSizes.FirstOrDefault(x => x.Id == v->RollSize).Width;
		switch (list)
		{
			case SpecList.Source:
				foreach (var x in PrinterModel.Sources) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name), Attribute = x.Attribute, Enlarge = x.Feed == PrinterModel.Roll ? 1 : 0 }); }
				break;
			case SpecList.Media:
				foreach (var x in PrinterModel.Media.Where(x => (x.Feeds & feed) != 0)) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name), Inkset = x.Inkset, InksetName = Ansi(PrinterModel.Inksets[x.Inkset]) }); }
				break;
			case SpecList.Quality:
				foreach (var x in PrinterModel.Qualities.Where(x => x.Id <= media.Quality)) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name) }); }
				break;
			case SpecList.Color:
				foreach (var x in PrinterModel.Colors) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name) }); }
				break;
			case SpecList.ColorManagementEx:
				foreach (int id in media.LineDrawing ? PrinterModel.LineDrawingColorModes : PrinterModel.ColorModes) { items.Add(new SpecItem { ID = id, Enable = 1 }); }
				break;
			case SpecList.PageSize:
				foreach (var x in PrinterModel.PageSizes.Where(x => (x.Feeds & feed) != 0))
				{
					bool user = x.Id == PrinterModel.UserDefinedSize;
					int width = user ? v->UserWidth : x.Width;
					bool enable = feed != PrinterModel.Roll || v->RollSize == 0 || width <= rollWidth;
					items.Add(new SpecItem { ID = x.Id, Enable = enable ? 1 : 0, Name = Ansi(x.Name), Height = user ? v->UserHeight : x.Height, Width = width });
				}
				break;
			case SpecList.RollSize:
				foreach (var x in PrinterModel.RollSizes) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name), Width = x.Width - (v->NoMargin != 0 ? 0 : PrinterModel.RollMargin) }); }
				break;
			case SpecList.ReduceEnlarge:
				foreach (int id in feed == PrinterModel.Roll ? PrinterModel.RollFitTypes : PrinterModel.SheetFitTypes) { items.Add(new SpecItem { ID = id, Enable = 1 }); }
				break;
			case SpecList.AutoCut:
				foreach (var x in PrinterModel.AutoCuts) { items.Add(new SpecItem { ID = x.Id, Enable = 1, Name = Ansi(x.Name) }); }
				break;
		}
		return items;
	}

	private static sbyte* Ansi(string text)
	{
		lock (AnsiNames)
		{
			IntPtr p;
			if (!AnsiNames.TryGetValue(text, out p)) { AnsiNames[text] = p = Marshal.StringToHGlobalAnsi(text); }
			return (sbyte*)p;
		}
	}

	private static Dictionary<string, string> ReadIni(string section)
	{
		Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		string path = Path.Combine(Path.GetDirectoryName(typeof(Module1).Assembly.Location), "PICSDK.ini");
		bool inSection = false;
		foreach (string text in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
		{
			string line = text.Trim();
			int equals = line.IndexOf('=');
			if (line.StartsWith("[")) { inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase); }
			else if (inSection && equals > 0 && !line.StartsWith(";")) { values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim(); }
		}
		return values;
	}

	private static int Number(Dictionary<string, string> ini, string key)
	{
		string text;
		int number;
		return ini.TryGetValue(key, out text) && int.TryParse(text, out number) ? number : 0;
	}
}
