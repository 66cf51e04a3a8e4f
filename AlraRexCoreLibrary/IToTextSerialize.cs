/*
 * Contract for types that write their state as text lines.
 */
using System.IO;

namespace AlraRex.CoreLibrary
{
    public interface IToTextSerialize
    {
        void ToTextSerialize(TextWriter w);
    }
}
