/*
 * Keeps a field in step with a position in an answer's records. Clear resets it to a copy of the
 * initial field, and SetStep replays records from whichever starting point needs fewer
 * applications.
 */
using System;
using System.Linq;
using AlraRex.CoreLibrary;

namespace VisualControlLibrary
{
    public class OperationPlayer
    {
        public int CurrentStep { get; private set; }
        public BinaryField Field { get; private set; }
        Answer ans;
        readonly GameInfo gi;

        public OperationPlayer(GameInfo gi)
        {
            this.gi = gi;
            Clear();
        }
        public void SetAnswer(Answer ans)
        {
            this.ans = ans;
            Clear();
        }
        public void Clear()
        {
            CurrentStep = 0;
            Field = gi.InitialField.Clone();
        }
        public void SetStep(int step)
        {
            if (ans == null) return;
            step = Math.Min(ans.Records.Count(), step);

            var gap = step - CurrentStep;

            if (gap == 0) return;

            // Rebuilds from the start when that takes fewer applications than the distance. For
            // example, going from 10 to 3 replays 3 records rather than 7, while 10 to 8 walks
            // back 2. A forward move never lands here.
            if (step < Math.Abs(gap))
            {
                Clear();
                for (int i = 0; i < step; i++)
                {
                    var rec = ans.Records[i];
                    Field.Apply(gi.Filters[rec.FilterIndex], rec.Pos);
                }
            }
            else if (gap < 0)
            {
                // Walks back over records CurrentStep-1 down to step in reverse order, using the
                // same Apply call as the forward path.
                for (int i = CurrentStep - 1; i >= step; i--)
                {
                    var rec = ans.Records[i];
                    Field.Apply(gi.Filters[rec.FilterIndex], rec.Pos);

                }
            }
            else
            {
                for (int i = CurrentStep; i < step; i++)
                {
                    var rec = ans.Records[i];
                    Field.Apply(gi.Filters[rec.FilterIndex], rec.Pos);
                }
            }

            CurrentStep = step;
        }
    }
}
