/*
 * Enumerations for the hex view: commands, cursor moves, diff navigation, find outcomes, file
 * roles, layout, view mode, value kinds and cell widths.
 */
namespace Telvotia.App.Hex;

public enum HexByteOrder
{
    HiLo,
    LoHi,
}

public enum HexCommand
{
    None,
    Move,
    Digit,
    Undo,
    Copy,
    Find,
    FindNext,
    FindPrevious,
    Goto,
    NextDiff,
    PreviousDiff,
    Escape,
}

public enum HexDiffMove
{
    First,
    Previous,
    Next,
    Last,
}

public enum HexFileRole
{
    Local,
    Original,
    Result,
}

public enum HexFindOutcome
{
    Found,
    Wrapped,
    NotFound,
    Invalid,
    NoFile,
}

public enum HexLayout
{
    SideBySide,
    Stacked,
}

public enum HexMove
{
    Left,
    Right,
    Up,
    Down,
    PageUp,
    PageDown,
    RowStart,
    RowEnd,
    FileStart,
    FileEnd,
}

public enum HexResultState
{
    None,
    NotReady,
    Failed,
}

/// <summary>
/// Each integer size comes in an unsigned and a signed form, plus a 32-bit float.
/// </summary>
public enum HexValueKind
{
    U8,
    S8,
    U16,
    S16,
    U32,
    S32,
    F32,
}

public enum HexViewMode
{
    Hex,
    Graph2D,
}

/// <summary>
/// Each member's value equals its bit count, so (int)HexWidth.Bit32 is 32.
/// </summary>
public enum HexWidth
{
    Bit8 = 8,
    Bit16 = 16,
    Bit32 = 32,
}
