/*
 * Backs a dialog that lists named items, each with an optional size in MB, for the user to tick.
 * The constructor subscribes to every item's PropertyChanged event. Each IsSelected change on an
 * item then raises a TotalSizeMb change on the dialog, so the bound total stays current. After the
 * dialog closes, the caller reads the ticked names through GetSelectedItemNames.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.MethodDefinition.ViewModels
{
    public class SelectableItemVm : INotifyPropertyChanged
    {

        /// <summary>
        /// A null sizeMb marks the size as unknown; DisplayText then shows only the name, and the
        /// item adds 0 to the dialog total.
        /// </summary>
        public SelectableItemVm(string name, bool isSelected, float? sizeMb = null)
        {
            this.Name = name;
            this.IsSelected = isSelected;
            this.SizeMb = sizeMb;
        }

        public string Name { get; }

        public float? SizeMb { get; }

        /// <summary>
        /// PropertyChanged.Fody raises PropertyChanged for this auto-property, so changing it
        /// refreshes the dialog total through ItemVmOnPropertyChanged.
        /// </summary>
        public bool IsSelected { get; set; }

        public string DisplayText
        {
            get
            {
                if (!this.SizeMb.HasValue) return this.Name;
                // N0 rounds to whole numbers and applies the current culture's group separator;
                // for example, Name "Scan" with 1234.6 gives "Scan (1,235 MB)" under an en-US
                // culture.
                return $"{this.Name} ({SizeMb:N0} MB)";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    public class SelectItemsDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        public string Title { get; }
        public string Message { get; }

        public string ItemTypeName { get; }
        public string Header { get; }

        public IReadOnlyList<SelectableItemVm> ItemVms { get; }

        /// <summary>
        /// One item with a known size is enough to make this true.
        /// </summary>
        public bool AreSizesKnown => this.ItemVms.Any(item => item.SizeMb.HasValue);
  
        public bool IsHeaderShown => !string.IsNullOrEmpty(this.Header) || this.AreSizesKnown;

        /// <summary>
        /// Unknown sizes count as zero; with selected sizes 100, null and 50.5 the total is 150.5.
        /// Nothing notifies for this property except ItemVmOnPropertyChanged.
        /// </summary>
        public float TotalSizeMb => this.ItemVms.Where(item => item.IsSelected).Sum(item => item.SizeMb ?? 0);

        /// <summary>
        /// The interface setters below raise PropertyChanged only when the value actually changes.
        /// </summary>
        bool ICustomDialogViewModel.ShowCustomCloseButton
        {
            get => this._showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value) return;
                this._showCustomCloseButton = value;
                OnPropertyChanged();
            }
        }

        string ICustomDialogViewModel.CustomCloseButtonText
        {
            get => this._customCloseButtonText;
            set
            {
                // Uses an ordinal comparison, and two nulls count as equal, so assigning null
                // again raises no event.
                if (string.Equals(this._customCloseButtonText, value, System.StringComparison.Ordinal)) return;
                this._customCloseButtonText = value;
                OnPropertyChanged();
            }
        }

        public IDialogHost DialogHost
        {
            get => this._dialogHost;
            set
            {
                if (Equals(this._dialogHost, value)) return;
                this._dialogHost = value;
                OnPropertyChanged();
            }
        }

        public SelectItemsDialogViewModel(
            string title,
            string message,
            string itemTypeName,
            IReadOnlyList<SelectableItemVm> itemVms,
            string header = null)
        {
            this.Title = title;
            this.Message = message;
            this.ItemTypeName = itemTypeName;
            this.ItemVms = itemVms;
            this.Header = header;

            // A null item list throws here. Without this subscription, ticking an item would leave
            // the displayed total stale.
            foreach (var item in ItemVms)
            {
                item.PropertyChanged += ItemVmOnPropertyChanged;
            }
        }

        /// <summary>
        /// Closing is never vetoed, whatever the result.
        /// </summary>
        public bool OnClosing(DialogResult result)
        {
            return true;
        }

        public string[] GetSelectedItemNames()
        {
            // Keeps the order of ItemVms and keeps duplicate names; it returns an empty array when
            // nothing is selected.
            return this.ItemVms.Where(item => item.IsSelected)
                .Select(item => item.Name).ToArray();
        }

        private void ItemVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other item property are ignored, since only selection affects the
            // total.
            if (e.PropertyName == nameof(SelectableItemVm.IsSelected))
            {
                OnPropertyChanged(nameof(TotalSizeMb));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;


        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            this.PropertyChanged?.Invoke(this, args);
        }
    }
}
