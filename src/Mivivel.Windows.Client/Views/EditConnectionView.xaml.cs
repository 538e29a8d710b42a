/*
 * Lets the user edit up to four named connection entries, which are stored in the application
 * settings as one string. Load fills four name/address text box pairs from a comma-separated list
 * of Name=Addr pairs. The save handler rebuilds that string from the boxes whose name is filled,
 * marks invalid addresses red, writes and saves the setting, then raises BackToConnectView. The
 * back button raises the same delegate without saving anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net.Sockets;
using Mivivel.Windows.Client.Misc;

namespace Mivivel.Windows.Client.Views
{
    /// <summary>
    /// Interaktionslogik für EditConnectionView.xaml
    /// </summary>
    public partial class EditConnectionView : UserControl
    {
        /// <summary>
        /// Public delegate field rather than an event, so callers can invoke or replace it as well
        /// as add handlers.
        /// </summary>
        public EventHandler BackToConnectView;

        public EditConnectionView()
        {
            InitializeComponent();

            BackToConnectView += (sender, args) =>
            {
                // Leerer Handler, damit BackToConnectView beim Aufruf nie null ist.
            };
        }

        /// <summary>
        /// Reads the setting back into the text boxes. Any exception is swallowed, and the boxes
        /// filled up to that point keep their values.
        /// </summary>
        public void Load()
        {
            try
            {

                // The index i counts every comma segment, so a segment without '=' still uses up a
                // slot. For example, "A=1,x,B=2" fills entries 1 and 3 and leaves entry 2
                // unchanged. Segments after the fourth are ignored.
                var arrayOfEntries = Mivivel.Windows.Client.Properties.Settings.Default.IpAddressList.Split(',');

                for (var i = 0; i < arrayOfEntries.Length; i++)
                {
                    if (!arrayOfEntries[i].Contains("="))
                        continue;

                    if (i == 0)
                    {
                        // Only the text before the first '=' and the text between the first and
                        // second '=' are used, so "A=b=c" shows name A and address b.
                        tbEntry1Name.Text = arrayOfEntries[i].Split('=')[0];
                        tbEntry1Address.Text = arrayOfEntries[i].Split('=')[1];
                    }

                    if (i == 1)
                    {
                        tbEntry2Name.Text = arrayOfEntries[i].Split('=')[0];
                        tbEntry2Address.Text = arrayOfEntries[i].Split('=')[1];
                    }

                    if (i == 2)
                    {
                        tbEntry3Name.Text = arrayOfEntries[i].Split('=')[0];
                        tbEntry3Address.Text = arrayOfEntries[i].Split('=')[1];
                    }

                    if (i == 3)
                    {
                        tbEntry4Name.Text = arrayOfEntries[i].Split('=')[0];
                        tbEntry4Address.Text = arrayOfEntries[i].Split('=')[1];
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        private bool IsValidAddressEntry(string entryString)
        {
            return true;
        }

        private void SaveIpListEntriesClicked(object sender, RoutedEventArgs e)
        {
            var isNotValid = false;

            List<string> entries = new List<string>();

            // An entry with an empty name is left out entirely, even if its address box contains
            // text.
            if (!string.IsNullOrEmpty(tbEntry1Name.Text))
            {
                entries.Add(string.Format("{0}={1}", tbEntry1Name.Text, tbEntry1Address.Text));

                if (!IsValidAddressEntry(tbEntry1Address.Text))
                {
                    tbEntry1Address.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    isNotValid = true;
                }
                else
                {
                    tbEntry1Address.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    isNotValid = false;
                }
            }

            if (!string.IsNullOrEmpty(tbEntry2Name.Text))
            {
                entries.Add(string.Format("{0}={1}", tbEntry2Name.Text, tbEntry2Address.Text));

                if (!IsValidAddressEntry(tbEntry2Address.Text))
                {
                    tbEntry2Address.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    isNotValid = true;
                }
                else
                {
                    tbEntry2Address.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                }
            }

            if (!string.IsNullOrEmpty(tbEntry3Name.Text))
            {
                entries.Add(string.Format("{0}={1}", tbEntry3Name.Text, tbEntry3Address.Text));

                if (!IsValidAddressEntry(tbEntry3Address.Text))
                {
                    tbEntry3Address.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    isNotValid = true;
                }
                else
                {
                    tbEntry3Address.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                }

            }

            if (!string.IsNullOrEmpty(tbEntry4Name.Text))
            {
                entries.Add(string.Format("{0}={1}", tbEntry4Name.Text, tbEntry4Address.Text));

                if (!IsValidAddressEntry(tbEntry4Address.Text))
                {
                    tbEntry4Address.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    isNotValid = true;
                }
                else
                {
                    tbEntry4Address.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                }
            }

            // If any address is marked invalid, nothing is saved and the view stays open.
            if (isNotValid) return;

            // Joins the entries as comma-separated Name=Addr pairs, the format that Load parses. A
            // comma or '=' typed into a box will split differently when the setting is read back.
            var ipAddressList = string.Join(",", entries);


            Mivivel.Windows.Client.Properties.Settings.Default.IpAddressList = ipAddressList;
            // The setting is saved before the delegate hands control back to the connect view.
            Mivivel.Windows.Client.Properties.Settings.Default.Save();

            BackToConnectView(this, new EventArgs());
        }

        private void BackToConnectViewClicked(object sender, RoutedEventArgs e)
        {
            BackToConnectView(this, new EventArgs());
        }

    }

        
}
