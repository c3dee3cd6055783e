/*
 * Declares explicit-layout structs that each end with an int count at a fixed byte offset, plus
 * two classes with empty constructors, one of which holds a static counter.
 */
namespace FortranSupport {
    using Salford.Fortran;
    #pragma warning disable 109

    internal sealed class FortranGlobals
    {
        #pragma warning disable 1591
        public FortranGlobals()
        {
        }

        /// <summary>
        /// Static, so one value is shared by all code in the process rather than held per instance.
        /// </summary>
        internal static int Counter;
    }
    internal sealed class Clib
    {
        public Clib()
        {
        }
    }
}

/// <summary>
/// Size 70004 is the 70000 bytes before n_anker plus its own four bytes.
/// </summary>
[global::System.Runtime.InteropServices.StructLayoutAttribute (global::System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 8, Size = 70004)]

public struct CharacterBuffer
{
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public global::Salford.Fortran.Character anker;
    
    [global::System.Runtime.InteropServices.FieldOffset(70000)]
    public int n_anker;
}
/// <summary>
/// Bytes 24 to 8015 hold no named field, and icont's four bytes end at 8020.
/// </summary>
[global::System.Runtime.InteropServices.StructLayoutAttribute (global::System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 8, Size = 8020)]

public struct DebugRecord
{
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public double DebInitial;
    
    [global::System.Runtime.InteropServices.FieldOffset(8)]
    public double debb;
    
    [global::System.Runtime.InteropServices.FieldOffset(16)]
    public double deb_pop;
    
    [global::System.Runtime.InteropServices.FieldOffset(8016)]
    public int icont;
}
/// <summary>
/// YPunch starts 79992 bytes after XPunch, and PunchCount sits at twice that offset.
/// </summary>
[global::System.Runtime.InteropServices.StructLayoutAttribute (global::System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 8, Size = 159988)]

public struct PunchGrid
{
    [global::System.Runtime.InteropServices.FieldOffset(159984)]
    public int PunchCount;
    
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public double XPunch;
    
    [global::System.Runtime.InteropServices.FieldOffset(79992)]
    public double YPunch;
}
