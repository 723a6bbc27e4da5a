/*
 * Dialog for choosing one client from the given collection; double-click or Escape closes it. On
 * closing, the grid's selected row, if any, becomes SelectedClient. With no row selected,
 * SelectedClient keeps ClientNo and ClientName empty.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ElleVel.Common;

namespace ElleVel.DorreRio
{
	/// <summary>
	/// Interaktionslogik für SelectRamClient.xaml
	/// </summary>
	public partial class SelectRamClient : Window
	{
        internal Client SelectedClient;
        /// <summary>
        /// Static, so each new dialog replaces the collection for all instances.
        /// </summary>
        internal static ObservableCollection<Client> RamClients;

		internal SelectRamClient(ObservableCollection<Client> clients)
		{
            this.SelectedClient = new Client() { ClientNo = string.Empty, ClientName = string.Empty };

			RamClients = clients;
			this.InitializeComponent();
		}

		private void ClientGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.Escape))
			{
				this.Close();
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (ClientGrid.SelectedItem != null)
            {
                this.SelectedClient = (Client)ClientGrid.SelectedItem;
            }
        }
	}
}
