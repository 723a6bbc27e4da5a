/*
 * Backs a searchable client list: the view model takes the client collection from SelectRamClient,
 * wraps it in a CollectionViewSource and filters it by text. The filter handler hides a client
 * only when its number, name and address all lack the current filter text, ignoring case. Setting
 * FilterText raises PropertyChanged and refreshes the view so the filter runs again.
 */
using ElleVel.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElleVel.DorreRio
{
    public class RamWindowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Client> RamClients { set; get; }
        public CollectionViewSource ViewSource { get; set; }

        private string _filterText;

        public RamWindowViewModel()
        {
            _filterText = string.Empty;
            RamClients = SelectRamClient.RamClients;
            ViewSource = new CollectionViewSource();
            ViewSource.Source = RamClients;
            // The handler runs for each item when the view is built and again on every Refresh.
            ViewSource.Filter += ViewSource_Filter;
        }

        private void ViewSource_Filter(object sender, FilterEventArgs e)
        {
            var show = true;

            var client = (Client)e.Item;

            // An empty filter text accepts every client.
            if (this._filterText != "")
            {
                // The text is lowered on both sides, so filter "ber" matches the name "Berger";
                // any one of the three fields containing it keeps the client visible.
                if (!client.ClientNo.ToLower().Contains(_filterText.ToLower()) &&
                    !client.ClientName.ToLower().Contains(_filterText.ToLower()) &&
                    !client.ClientAddress.ToLower().Contains(_filterText.ToLower()))
                    show = false;
            }

            e.Accepted = show;
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                if (value != _filterText)
                {
                    _filterText = value;
                    OnPropertyChanged();
                    // Refresh the view when the filter text changes
                    ViewSource.View.Refresh();
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
