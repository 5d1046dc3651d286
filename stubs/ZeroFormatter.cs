// Stand-in for the ZeroFormatter library (not served by NuGet): only the attributes that Message carries.
// Nothing here serializes; the wire format is ProtoServer's JSON frame.
using System;

namespace ZeroFormatter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ZeroFormattableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(int index)
        {
        }
    }
}
