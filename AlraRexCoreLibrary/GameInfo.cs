/*
 * One puzzle instance: a start field, a target field of the same size, and a list of filters built
 * from BinaryFields. Its text form is the initial field, the final field, a line with the filter
 * count, then each filter. The reading constructor rebuilds each filter from a BinaryField block,
 * so it and ToTextSerialize must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;

namespace AlraRex.CoreLibrary
{
    public class GameInfo : IToTextSerialize
    {
        public readonly BinaryField InitialField;
        public readonly BinaryField FinalField;
        public readonly ReadOnlyCollection<BinaryFieldFilter> Filters;

        public GameInfo(BinaryField initialField, BinaryField finalField, IEnumerable<BinaryField> filters)
        {
            // Only the two fields' width and height are compared; this constructor places no size
            // or count check on the filters.
            if (initialField.Width != finalField.Width ||
                initialField.Height != finalField.Height)
            {
                throw new ArgumentException("最初と最後の盤面サイズは同じであるべき");
            }

            this.InitialField = initialField;
            this.FinalField = finalField;
            this.Filters = filters.Select(x => new BinaryFieldFilter(x)).ToList().AsReadOnly();
        }

        public GameInfo(TextReader r)
        {
            {
                this.InitialField = new BinaryField(r);
                this.FinalField = new BinaryField(r);
                
                var count = SerializeHelper.ReadInt32(r);
                // A count below zero or above MaxCountOfFilter (128) rejects the whole text before
                // any filter is read.
                if (count < 0 || count > ConstValues.MaxCountOfFilter)
                {
                    throw new InvalidDataException();
                }
                var list = new List<BinaryFieldFilter>(count);
                for (int i = 0; i < count; i++)
                {
                    list.Add(new BinaryFieldFilter(new BinaryField(r)));
                }
                this.Filters = list.AsReadOnly();
            }
        }

        public void ToTextSerialize(TextWriter w)
        {
            {
                this.InitialField.ToTextSerialize(w);
                this.FinalField.ToTextSerialize(w);
                w.WriteLine(this.Filters.Count());

                this.Filters.ForEach(x =>
                {
                    x.ToTextSerialize(w);
                });
            }
        }
    }
}
