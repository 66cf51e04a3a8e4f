/*
 * Plays back an answer's filter records as a black-and-white image. The scroll bar picks the step,
 * and each change queues an idle-priority redraw through OperationPlayer. A toggle button moves
 * the scroll bar on a timer. UpdateView(GameInfo) must run before UpdateView(Answer), because the
 * latter uses the player the former creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AlraRex.CoreLibrary;

namespace VisualControlLibrary
{
    public partial class FilterOperationViewControl : UserControl
    {
        public FilterOperationViewControl()
        {
            // Two-entry palette, white then black, used for every indexed bitmap drawn from the
            // field.
            palette = new BitmapPalette(
                new List<Color> { Colors.White, Colors.Black }
                );

            InitializeComponent();
        }

        Answer answer;
        int targetStep;
        OperationPlayer player;
        BitmapPalette palette;
        public void UpdateView(GameInfo gi)
        {
            player = new OperationPlayer(gi);
        }
        public void UpdateView(Answer ans)
        {
            this.answer = ans;
            player.SetAnswer(ans);

            scrollBarMain.Maximum = ans.Records.Count();
            scrollBarMain.Value = 0;
            // Called directly because setting Value to 0 when it is already 0 raises no
            // ValueChanged, so the first frame would not be drawn.
            scrollBarMain_ValueChanged(this,
                new RoutedPropertyChangedEventArgs<double>(0, 0));
        }

        private void scrollBarMain_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            targetStep = (int)e.NewValue;
            // The callback reads the targetStep field when it runs, so queued callbacks from a
            // burst of scroll events all draw the latest step, and SetStep returns early on the
            // repeats.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        player.SetStep(targetStep);
                        imageMain.Source = player.Field.ConvertToIndexedBitmap(palette);
                    }),
                    System.Windows.Threading.DispatcherPriority.SystemIdle);
        }
        DispatcherTimer timer;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (timer != null)
            {
                timer.Stop();
                timer = null;
                button.Content = "再生";
                return;
            }

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 30);
            timer.Tick += (se, ev) =>
                {
                    // Advances by a 300th of the range every 30 ms, so a full pass takes about 9
                    // seconds; with 600 records that is 2 steps per tick.
                    scrollBarMain.Value += scrollBarMain.Maximum / 300;
                };
            timer.Start();
            button.Content = "停止";
        }
    }
}
