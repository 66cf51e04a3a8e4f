/*
 * Wraps a filter pattern together with 32 copies of it shifted right by 0 to 31 bits, which
 * BinaryField.Apply indexes by the target column mod 32.
 */
using System.Threading.Tasks;

namespace AlraRex.CoreLibrary
{
    public class BinaryFieldFilter : BinaryField
    {
        /// <summary>
        /// 循環ビットシフトを施したフィルター群へのハンドル。
        /// </summary>
        internal readonly BinaryField[] Filters;
        public BinaryFieldFilter(BinaryField field)
            : base(field)
        {
            Filters = new BinaryField[FieldBitCount];
            this.Filters[0] = field.Clone();
            // Each index writes only its own slot, so the shifted copies are built in parallel.
            Parallel.For(1, FieldBitCount, i =>
            {
                this.Filters[i] = new BinaryField(field, i);
            });
        }
    }
}
