/*
 * A WPF tab that asks for a .matchinfo file when the mouse first enters its grid, keeps a numbered
 * list of player IDs, and hands a new Match to MatchCreated subscribers when the listen button is
 * clicked. If the file dialog is cancelled or the file fails to parse, the grid is disabled until
 * Grid_Loaded enables it again. Every add or remove of a player ends with UpdatePlayerList, so the
 * text box always mirrors the players list.
 */
using Microsoft.Win32;
using AlraRex.CoreLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VisualControlLibrary;

namespace SampleServer
{
    /// <summary>
    /// MatchManagementTab.xaml の相互作用ロジック
    /// </summary>
    public partial class MatchManagementTab : UserControl
    {
        MatchInfo matchInfo;
        List<IDField> players = new List<IDField>();
        Action<Match> matchCreated;

        public MatchManagementTab()
        {
            InitializeComponent();
            // Starts with one player; RemovePlayer never goes below this one.
            AddPlayer();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            grid.IsEnabled = true;
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (grid.IsEnabled && matchInfo == null)
            {
                OpenMatchInfo();
                // Disabling the grid stops the dialog from reopening on every later mouse entry.
                if (matchInfo == null) grid.IsEnabled = false;
            }
        }

        private void OpenMatchInfo()
        {
            var ofd = new OpenFileDialog();
            ofd.Title = "試合情報を選択してください。";
            ofd.FileName = "試合情報";
            ofd.Filter = "MatchInfoファイル(*.matchinfo)|*.matchinfo";
            if(ofd.ShowDialog() == true)
            {
                using (var sr = new StreamReader(ofd.FileName))
                {
                    try
                    {
                        // On a parse exception matchInfo stays null and only a message box is
                        // shown.
                        this.matchInfo = new MatchInfo(sr);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("不正な試合情報が指定されました。");
                    }
                }
            }
            if (matchInfo != null)
            {
                matchInfoView.UpdateView(matchInfo);
            }
        }

        private void ButtonListenRequest_Click(object sender, RoutedEventArgs e)
        {
            // Each player ID is paired with its own string form, and the clicked button is then
            // disabled so each click creates at most one Match.
            var match = new Match(matchInfo, players.Select(p => Tuple.Create(p, p.ToString())));
            if (matchCreated != null)
            {
                matchCreated(match);
            }
            (sender as Button).IsEnabled = false;
        }
        public event Action<Match> MatchCreated
        {
            add { matchCreated += value; }
            remove { matchCreated -= value; }
        }

        private void ButtonAddPlayer_Click(object sender, RoutedEventArgs e)
        {
            AddPlayer();
        }

        private void ButtonRemovePlayer_Click(object sender, RoutedEventArgs e)
        {
            RemovePlayer();
        }
        private void RemovePlayer()
        {
            if (players.Count > 1)
            {
                players.RemoveAt(players.Count - 1);
            }
            UpdatePlayerList();
        }

        private void AddPlayer()
        {
            // The name comes from the count before adding, so with two players the new one is
            // "プレイヤー3".
            string str = "プレイヤー" + (players.Count + 1);
            IDField id = IDField.GetStringHashID(str);
            players.Add(id);
            UpdatePlayerList();
        }

        private void UpdatePlayerList()
        {
            string str = "";
            foreach (var i in players)
            {
                // Writes one line per player: its string form, a space, then its ID.
                str += i.ToString() + " " + i.ID + System.Environment.NewLine;
            }
            textBoxPlayers.Text = str;
        }
    }
}
