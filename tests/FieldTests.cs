/*
 * Checks the bit-field type against independent expectations: stamping by XOR compared with a
 * cell-by-cell reference, false-cell counts and equality that ignore bits beyond the width, round
 * trips through drawing bitmaps, and an operation player that replays a prefix of an answer's
 * records. Each test builds fresh fields from row strings through TestData, so no field is shared
 * between tests.
 */
using System.Drawing;
using System.Linq;
using AlraRex.CoreLibrary;
using VisualControlLibrary;
using Xunit;

namespace AlraRex.Tests
{
    public class FieldTests
    {
        /// <summary>
        /// A 40-by-3 field holding 120 cells, 13 of them on: 4 in the first row, 6 in the second
        /// and 3 in the third.
        /// </summary>
        static readonly string[] FieldRows =
        {
            "1000000000000000000000000000000110000001",
            "0110000000000000000000000000000001100110",
            "0001000000000000000000000000000000011000",
        };
        /// <summary>
        /// A 3-wide, 2-tall stamp with five on cells.
        /// </summary>
        static readonly string[] StampRows = { "101", "111" };

        /// <summary>
        /// The stamp XOR-ed cell by cell, for comparison with the packed Apply.
        /// </summary>
        static BinaryField ApplyCellByCell(BinaryField field, BinaryField stamp, int left, int top)
        {
            // Works on a clone so the caller's field stays unchanged for the packed Apply that
            // runs on it afterwards.
            var result = field.Clone();
            stamp.Loop((p, on) =>
            {
                int x = left + p.X, y = top + p.Y;
                // Stamp cells that land outside the field are dropped, so a stamp partly off the
                // edge flips only the cells it overlaps.
                if (on && 0 <= x && x < field.Width && 0 <= y && y < field.Height)
                {
                    // An on stamp cell flips the field cell; off stamp cells leave it alone.
                    result[x, y] = !result[x, y];
                }
            });
            return result;
        }

        /// <summary>
        /// Positions cover one inside the field, one partly off the top-left where only (0,0) and
        /// (1,0) flip, one entirely off the left edge that changes nothing, one across columns 30
        /// to 32, and one that runs one column past the right edge.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(-1, -1)]
        [InlineData(-33, 0)]
        [InlineData(30, 0)]
        [InlineData(38, 1)]
        public void Apply_XorsTheStampAtThePosition(int left, int top)
        {
            var field = TestData.Field(FieldRows);
            var stamp = TestData.Field(StampRows);
            var expected = ApplyCellByCell(field, stamp, left, top);

            field.Apply(new BinaryFieldFilter(stamp), left, top);

            // The operator, the text form and the false count must all agree with the reference.
            Assert.True(field == expected);
            Assert.Equal(expected.ToTextSerialize(), field.ToTextSerialize());
            int falseCells = 0;
            expected.Loop((p, on) => falseCells += on ? 0 : 1);
            Assert.Equal(falseCells, field.CountFalse());
        }

        [Fact]
        public void CountFalseAndEquality_LookOnlyAtCells()
        {
            var field = TestData.Field(FieldRows);
            // 120 cells minus the 13 on cells in FieldRows.
            Assert.Equal(120 - 13, field.CountFalse());
            // Stamps past the right edge leave a padding bit set, which neither counts nor compares.
            field.Apply(new BinaryFieldFilter(TestData.Field("11")), 39, 0);
            // This flips only column 39 back, so every real cell matches the original again.
            field.Apply(new BinaryFieldFilter(TestData.Field("10")), 39, 0);
            Assert.True(field == TestData.Field(FieldRows));
            Assert.Equal(120 - 13, field.CountFalse());

            // Cell (5,2) is off in FieldRows, so setting it makes the fields differ.
            field[5, 2] = true;
            Assert.True(field != TestData.Field(FieldRows));
            // The same two cell values laid out as 2-by-1 and 1-by-2 are not equal, so the shape
            // takes part in equality.
            Assert.False(TestData.Field("10") == TestData.Field("1", "0"));
        }

        [Fact]
        public void DrawingBitmap_BlackForTrueWhiteForFalse_AndBack()
        {
            var field = TestData.Field(FieldRows);
            using (var bitmap = field.ConvertToDrawingBitmap())
            {
                // Cell (0,0) is on in FieldRows and cell (1,0) is off.
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
                Assert.True(bitmap.ConvertToBinaryFieldFromBitmap() == field);
            }
            using (var grey = new Bitmap(2, 1))
            {
                // A darker grey at 96 reads as on and a lighter grey at 160 as off, so the cut-off
                // lies between those levels.
                grey.SetPixel(0, 0, Color.FromArgb(96, 96, 96));
                grey.SetPixel(1, 0, Color.FromArgb(160, 160, 160));
                Assert.True(grey.ConvertToBinaryFieldFromBitmap() == TestData.Field("10"));
            }
        }

        [Fact]
        public void OperationPlayer_SetStep_GivesTheFieldOfThatManyRecords()
        {
            var gi = TestData.ReadMatchInfo().Problems[0];
            var answer = Answer.ParseAnswer("4\n1 1 1\n0 0 0\n1 -1 2\n0 3 3\n");
            var player = new OperationPlayer(gi);
            player.SetAnswer(answer);

            // Steps go forward, backward and past the four records, so SetStep has to give the
            // right field from any earlier step.
            foreach (var step in new[] { 4, 3, 1, 2, 0, 9 })
            {
                player.SetStep(step);
                // The expected field is rebuilt from the initial field each time by applying the
                // first step records.
                var expected = gi.InitialField.Clone();
                answer.Records.Take(step).ForEach(r => expected.Apply(gi.Filters[r.FilterIndex], r.Pos));
                Assert.True(player.Field == expected, "step " + step);
                // Step 9 is capped at the four records the answer has.
                Assert.Equal(System.Math.Min(step, 4), player.CurrentStep);
            }
        }
    }
}
