/*
 * Lets an operator build a two-game match definition and save it as a text file. Every edit,
 * whether to the name, a game's time limit or a game's images, goes through UpdateMatchInfo. That
 * method rebuilds the single matchInfo field from the changed part plus the current values,
 * refreshes MatchInfoView and re-runs ValidateMatchInfo, which switches the save button on or off.
 * Game problems come from MakeGameInfo, which leads the user through three file dialogs and
 * returns null when the user cancels or the images cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using AlraRex.CoreLibrary;

namespace SampleServer
{
    /// <summary>
    /// MatchMakingTab.xaml の相互作用ロジック
    /// </summary>
    public partial class MatchMakingTab : UserControl
    {
        /// <summary>
        /// The current match definition; the code here replaces it whole on each change rather than
        /// editing its parts.
        /// </summary>
        private MatchInfo matchInfo;

        public MatchMakingTab()
        {
            InitializeComponent();
            // TextBox_TextChanged reads matchInfo, so it has to exist before the name is written
            // into the text box below.
            matchInfo = CreateDefaultMatchInfo();
            textBoxMatchName.Text = matchInfo.Name;
        }

        /// <summary>
        /// 空の問題と点数が設定されたMatchInfoを作ります。
        /// </summary>
        /// <returns></returns>
        private MatchInfo CreateDefaultMatchInfo()
        {
            var defaultStamp = new BinaryField(1, 1);
            var defaultGameInfo = new GameInfo(defaultStamp, defaultStamp, new BinaryField[0]);

            const string defaultName = "新しい問題";
            // 300000 ms is 5 minutes; the first entry is game 0's time limit and the second is
            // game 1's.
            var defaultMilliSecondsOfGames = new int[] { 300000, 300000 };//デフォルト＝5分

            return new MatchInfo(defaultName, defaultMilliSecondsOfGames, new GameInfo[] { defaultGameInfo, defaultGameInfo });
        }

        /// <summary>
        /// ファイルを探したり、読みこんだりして、問題を作成します。
        /// </summary>
        /// <returns>問題情報</returns>
        private GameInfo MakeGameInfo()
        {
            // One dialog is reused for all three picks, with its file name, title and multiselect
            // setting changed before each one.
            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.DefaultExt = ".bmp;.png;.jpg";
            ofd.Filter = "画像ファイル (.bmp;.png;.jpg)|*.bmp;*.png;*.jpg";

            try
            {
                ofd.FileName = "初期画像";
                ofd.Title = "初期画像を選んでください。";
                // If the user cancels, ShowDialog throws, and the catch below turns that into a
                // null result.
                ShowDialog(ofd);
                var beforePath = ofd.FileName;

                ofd.FileName = "最終画像";
                ofd.Title = "最終画像を選んでください。";
                ShowDialog(ofd);
                var afterPath = ofd.FileName;

                ofd.FileName = "スタンプ画像";
                ofd.Title = "スタンプ画像を選んでください。";
                ofd.Multiselect = true;
                ShowDialog(ofd);
                var stampPaths = ofd.FileNames;
                
                //ここから実際の問題づくり
                var beforeBF = loadImage(beforePath);
                var afterBF = loadImage(afterPath);

                // The start and goal images must have the same width and height; for example, a
                // 32x32 start with a 32x24 goal returns null.
                if (beforeBF.Width != afterBF.Width ||
                    beforeBF.Height != afterBF.Height)
                {
                    return null;
                }

                // Select is lazy, so the stamp images load only when AddRange enumerates them,
                // which is still inside the try; a stamp that fails to load also ends in null.
                var stamps = stampPaths.Select(i => loadImage(i));
                // A 1x1 stamp whose only cell is set; it is added before the chosen stamps, so it
                // is always entry 0 of the list.
                var found = new BinaryField(1,1);
                found[0,0] = true;

                //スタンプ画像のリストの前に必ず見つかり、足り得るスタンプを追加
                var stampList = new List<BinaryField>();
                stampList.Add(found);
                stampList.AddRange(stamps);

                return new GameInfo(beforeBF, afterBF, stampList);
            }
            catch (Exception)
            {
                // Any exception, including a cancelled dialog or an image that fails to load,
                // gives null, which the edit buttons report with a message.
                return null;
            }
        }

        /// <summary>
        /// チェックをせずにファイルパスを指定して画像を問題にします。
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns></returns>
        private BinaryField loadImage(string path)
        {
            // Nothing is checked here; a bad path or an unreadable image throws to the caller.
            var image = new BitmapImage(new Uri(path));
            return ExtentionsForWPF.ConvertToBinaryField(image);
        }

        /// <summary>
        /// ダイアログに対し、Nullチェックをし、適切に処理をしない場合例外をスローします。
        /// </summary>
        /// <param name="ofd">ファイルを開くダイアログ</param>
        private void ShowDialog(Microsoft.Win32.OpenFileDialog ofd)
        {
            var result = ofd.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null count as not confirmed.
            if (result == false || result == null)
            {
                throw new Exception();   
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MakeGameInfo();
        }

        /// <summary>
        /// 指定した番号の問題のみGameInfoを更新します。
        /// </summary>
        /// <param name="index">更新する問題番号</param>
        /// <param name="gi">問題情報</param>
        private void UpdateGameInfo(int index, GameInfo gi)
        {
            // Copies the problems so that one slot can be replaced, then hands the new list to
            // UpdateMatchInfo to build a fresh MatchInfo.
            var gameInfos = matchInfo.Problems.ToList();
            gameInfos[index] = gi;

            UpdateMatchInfo(problems: gameInfos);
        }

        private void Game0EditButton_Click(object sender, RoutedEventArgs e)
        {
            var gi = MakeGameInfo();
            if (gi == null)
            {
                MessageBox.Show("おそらく画像が不正なため問題を作成できませんでした。初期画像と最終画像のサイズは同じにしてください");
                return;
            }
            UpdateGameInfo(0, gi);
            MatchInfoView.UpdateView(matchInfo);
        }

        private void Game1EditButton_Click(object sender, RoutedEventArgs e)
        {
            var gi = MakeGameInfo();
            if (gi == null)
            {
                MessageBox.Show("おそらく画像が不正なため問題を作成できませんでした。初期画像と最終画像のサイズは同じにしてください");
                return;
            }
            UpdateGameInfo(1, gi);
            MatchInfoView.UpdateView(matchInfo);
        }

        /// <summary>
        /// もろもろをチェックし、保存ボタンの有効、無効を切り替えます。
        /// </summary>
        private void ValidateMatchInfo()
        {
            //もし、保存に関する情報を満たしていない場合、保存ボタンを無効化する
            SaveMatchButton.IsEnabled = false;
            // Saving needs a non-empty name, exactly two problems and at least one filter in each
            // problem; if any check fails, the button stays disabled from the line above.
            if (matchInfo.Name == string.Empty)
            {
                return;
            }
            if (matchInfo.Problems.Count != 2)
            {
                return;
            }
            if (matchInfo.Problems.Any(i => i.Filters.Count == 0))
            {
                return;
            }
            SaveMatchButton.IsEnabled = true;
        }

        private void SaveMatchButton_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();

            // Suggests the match name plus .matchinfo as the file name; FilterIndex counts from 1,
            // so the .matchinfo filter is preselected.
            sfd.FileName = matchInfo.Name + ".matchinfo";
            sfd.Filter = "MatchInfoファイル(*.matchinfo)|*.matchinfo|すべてのファイル(*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.Title = "保存先のファイルを選択してください";

            var result = sfd.ShowDialog();
            if (result == true)
            {
                // The file is written only after the user confirms, and the using block closes it
                // once serialization ends.
                using (var writer = new StreamWriter(sfd.FileName))
                {
                    matchInfo.ToTextSerialize(writer);
                }
            }

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var badChars = System.IO.Path.GetInvalidFileNameChars();
            // One message appears for each distinct invalid character, so two different bad
            // characters give two messages; the name below is applied either way.
            badChars.ForEach(c =>
            {
                if (textBoxMatchName.Text.Contains(c))
                {
                    MessageBox.Show("ファイル名に使用できない文字が含まれています。");
                }
            });
            UpdateMatchInfo(name: textBoxMatchName.Text);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var times = new List<int>(matchInfo.MilliSecondsOfGames);
            // Adds one minute to game 0; for example, 300000 ms becomes 360000 ms.
            times[0] = times[0] + 60 * 1000;

            UpdateMatchInfo(milliSecondsOfGames: times);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var times = new List<int>(matchInfo.MilliSecondsOfGames);
            // Removes a minute only when more than a minute remains; 90000 becomes 30000, but
            // 60000 stays as it is.
            if (times[0] > 60 * 1000)
            {
                times[0] = times[0] - 60 * 1000;
            }

            UpdateMatchInfo(milliSecondsOfGames: times);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var times = new List<int>(matchInfo.MilliSecondsOfGames);
            times[1] = times[1] + 60 * 1000;

            UpdateMatchInfo(milliSecondsOfGames: times);
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var times = new List<int>(matchInfo.MilliSecondsOfGames);
            // Uses the same one-minute rule as above, applied to game 1.
            if (times[1] > 60 * 1000)
            {
                times[1] = times[1] - 60 * 1000;
            }

            UpdateMatchInfo(milliSecondsOfGames: times);
        }

        /// <summary>
        /// マッチ情報を更新し、ビューを最新の状態にします。
        /// ほかにも起動したときにアップデートをかけます。
        /// </summary>
        private void UpdateMatchInfo(string name = null, IEnumerable<int> milliSecondsOfGames = null, IEnumerable<GameInfo> problems = null)
        {
            // A null argument falls back to the current value, so a caller passes only the part it
            // changes; with no arguments at all, the match is rebuilt unchanged.
            ApplyDefaultValue(ref name, matchInfo.Name);
            ApplyDefaultValue(ref milliSecondsOfGames, matchInfo.MilliSecondsOfGames);
            ApplyDefaultValue(ref problems, matchInfo.Problems);

            matchInfo = new MatchInfo(name, milliSecondsOfGames, problems);

            MatchInfoView.UpdateView(matchInfo);

            ValidateMatchInfo();
        }

        private void ApplyDefaultValue<T>(ref T value, T defaultValue)
        {
            if (value == null)
            {
                value = defaultValue;
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Brings the view and the save button's state in line with the default match once the
            // layout has loaded.
            UpdateMatchInfo();
        }

    }
}
