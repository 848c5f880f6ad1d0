// Stand-in for the native structures of the printer-driver SDK that 002 reaches through pointers (the
// driver's specification and settings, the observer link) and for the records its functions hand out.
// Module1 keeps them in unmanaged memory.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// What the bound printer offers. Its lists follow the settings it points at (source, media, roll,
/// margins); an empty printer name means no printer is bound and every list is empty.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 18016)]
public unsafe struct CDrvSpec
{
	[FieldOffset(0)] public DriverSettings* Current;
	[FieldOffset(8)] public fixed char Printer[256];
	/// <summary>What SetToDriver stored and ApplyUserDefault gives back.</summary>
	[FieldOffset(1024)] public DriverSettings UserDefault;
	[FieldOffset(18008)] public ObserverSubject Subject;
}

public unsafe struct CDrvSetting
{
	public CDrvSpec* Spec;
	public DriverSettings Values;
}

/// <summary>
/// Holds the attached managed observer as a GCHandle, or zero.
/// </summary>
public struct ObserverSubject
{
	public IntPtr Observer;
}

/// <summary>
/// Everything that can be set, in the driver's units (sizes in tenths of a millimetre, switches 2 on and
/// 1 off); it is also the driver-private part of the DEVMODE.
/// </summary>
public struct DriverSettings
{
	public int Copies, Orientation, Source, Media, Quality, Color, ColorManagementEx, PageSize, UserHeight, UserWidth;
	public int NoMargin, Trim, AutoCut, FitType, FitSize, AutoRotate, PageLine, Preview, HDDOption, RollSize;
}

public enum SpecList { Source, Media, Quality, Color, ColorManagementEx, PageSize, RollSize, ReduceEnlarge, AutoCut }

/// <summary>
/// One entry of a spec list; each list fills the fields it has. Names are ANSI strings that live as
/// long as the process.
/// </summary>
public unsafe struct SpecItem
{
	public int ID, Enable, Attribute, Enlarge, Inkset, Height, Width;
	public sbyte* Name;
	public sbyte* InksetName;
}

/// <summary>
/// What the printer reported; StatusCode is -1 when it did not answer.
/// </summary>
public struct PrinterStatus
{
	public int StatusCode, ActiveRoll, MediaID, PaperWidth, MediaID2, PaperWidth2, PaperSizeID, AsfMediaID, AsfPaperWidth, AsfPaperHeight, PSOption, Winder;
}

public struct XYPair
{
	public int x, y;
}

public struct PrintingInf
{
	/// <summary>Dots per inch that the current quality prints at.</summary>
	public XYPair xyRealResolution;
}
