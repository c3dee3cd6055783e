// Stands in for the Salford FTN95 .NET runtime: only the types that part 003's translated files name.
namespace Salford.Fortran
{
    using System;

    // Debug description the compiler attached to a translated unit; nothing reads it.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class DebugGlobalInfoAttribute : Attribute
    {
        public DebugGlobalInfoAttribute(byte[] info) { }
    }

    // One letter per argument of a translated procedure ('A': passed by address); nothing reads it.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SalfordArgumentInfoAttribute : Attribute
    {
        public SalfordArgumentInfoAttribute(string kinds) { }
    }

    // First byte of a fixed-length Fortran text; the owning struct's explicit size reserves the rest.
    public struct Character
    {
    }
}
