// Stand-in for the contact manager's .NET API, written from the add-in's calls; it is not the
// real product.
using System;

namespace Act.Framework.MutableEntities
{
    /// <summary>The most characters a string field holds.</summary>
    public class StringSizeAttribute : Attribute
    {
        public StringSizeAttribute(UInt16 size)
        {
            Size = size;
        }

        public UInt16 Size { get; private set; }
    }

    /// <summary>The length asked for a new string field.</summary>
    public class LengthAttribute : Attribute
    {
        internal readonly int Length;

        public LengthAttribute(int length)
        {
            Length = length;
        }
    }
}
