/*
 * Code-behind for the outputs page shows minilab outputs as a tree, with one group per minilab
 * type and one item per named output. The Loaded handler must run first. It fetches the
 * OutputsViewData resource that every later method uses, fills the tree and subscribes to
 * selection events. LoadMinilabs merges freshly fetched minilabs into that data rather than
 * rebuilding it. FindSelected and SelectOutputItem carry the current selection across a reload by
 * name. Edit callbacks reload or patch the tree and then raise onOutputsChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InputBoxWpf;
using NoritsuHFSetup2;
using NoritsuNOSetup;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.MinilabInterfaces;
using static OMInterfaces.MinilabInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using OutputData;

namespace OMSettings
{
    public partial class UcOutputs
    {
        /// <summary>
        /// Binds two-way by default. Its change callback copies each new value into _ParentWindow,
        /// and the CLR ParentWindow property reads that field, not this property.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register(
            "ParentWindow", typeof(Window), typeof(UcOutputs),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnNamePropertyChanged));

        public static readonly DependencyProperty BackPrintsListProperty = DependencyProperty.Register(
            "BackPrintsList", typeof(ObservableCollection<BackprintList>), typeof(UcOutputs),
            new FrameworkPropertyMetadata(null));

        private OutputsViewData outputsViewData;
        private Window _ParentWindow;

        public delegate void OutputsChangedEvent(object sender, bool isChanged);

        public delegate void OutputsEditEvent(object sender);

        public UcOutputs()
        {
            InitializeComponent();
        }

        public event OutputsChangedEvent onOutputsChanged;
        public event OutputsEditEvent onOutputsEdit;

        /// <summary>
        /// The cast assumes any value bound here is a Window or null.
        /// </summary>
        private static void OnNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UcOutputs control) control.ParentWindow = (Window)e.NewValue;
        }

        public ObservableCollection<BackprintList> BackPrintsList
        {
            get => (ObservableCollection<BackprintList>)GetValue(BackPrintsListProperty);
            set => SetValue(BackPrintsListProperty, value);
        }

        public Window ParentWindow
        {
            get => _ParentWindow;
            set => _ParentWindow = value;
        }

        /// <summary>
        /// Forces a full reload, because a deleted format can change the outputs that are fetched.
        /// </summary>
        private async void FormatDeleted(object sender, System.EventArgs e)
        {
            await LoadMinilabs(true);
            onOutputsChanged?.Invoke(this, true);
        }

        private async void UCOutputs_Loaded(object sender, RoutedEventArgs e)
        {
            // The resource must exist and be an OutputsViewData, because the next line
            // dereferences it.
            outputsViewData = Resources["OutputsViewData"] as OutputsViewData;
            // The value is copied once at load time, so setting ParentWindow later does not reach
            // the view data.
            outputsViewData.ParentWindow = ParentWindow;

            await LoadMinilabs();

            // The subscription is made only after the first load has completed.
            GetSelected.selectedEvent += GetSelected_selectedEvent;
        }

        /// <summary>
        /// Without reset, a tree that already has groups is left as it is. With reset, existing
        /// groups and items are kept, groups whose type has gone are dropped, and only item names
        /// not yet present are added.
        /// </summary>
        private async Task LoadMinilabs(bool reset = false,
            KeyValuePair<string, object>? item = null)
        {
            if (!reset && outputsViewData.Outputses.Any()) return;
            List<MinilabOutput> minilabs;
            try
            {
                minilabs = await GetMinilabs();
            }
            catch (System.Exception)
            {
                // A failed fetch leaves the tree as it was, with no error raised to the caller.
                return;
            }

            ClearRemovedOutputs(minilabs);

            foreach (var minilab in minilabs)
            {
                if (minilab.Type == "I") continue;

                // The first existing group with the same type is reused, so its items and
                // selection survive the reload.
                var o =
                    outputsViewData.Outputses.Where(p => p.Type == minilab.Type.ToString()).FirstOrDefault();

                Output output;

                if (o == null)
                {
                    output = new Output
                    {
                        Type = minilab.Type.ToString(), OutputName = MinilabDescription(minilab.Type)
                    };
                }
                else
                {
                    output = o;
                }


                // Items are deduplicated by display name, not by key. If two keys map to the same
                // name, only the first key gets an item.
                if (minilab.MinilabDictionary != null)
                    foreach (var outputName in minilab.MinilabDictionary)
                        if (output.OutputItems.Where(p => p.Name == outputName.Value).FirstOrDefault() == null)
                            output.OutputItems.Add(new OutputItem
                            {
                                Name = outputName.Value,
                                MinilabId = outputName.Key,
                                Type = minilab.Type.ToString(), Parent = output
                            });

                // A new group is attached only after its items are filled, so bound views see it
                // complete.
                if (o == null) outputsViewData.Outputses.Add(output);
            }

            // Restores the selection captured before the reload. It finds the item by name,
            // because items added by the reload are new objects.
            if (item != null) SelectOutputItem((KeyValuePair<string, object>)item);
        }

        /// <summary>
        /// Each configured type gets an entry even when the data source returns nothing for it. For
        /// example, if the source returns only B and the types are A and B, the result is A (empty)
        /// and then B, sorted by type string.
        /// </summary>
        private static async Task<List<MinilabOutput>> GetMinilabs()
        {
            var MinilabTypes = OutDataMvm.MinilabTypes;
            IMinilab iMinilab1 = new MinilabData();
            var resultList = await iMinilab1.MinilabAllOutputsAsync();
            foreach (var c in MinilabTypes)
            {
                var type = c.ToString();
                // A type missing from the list gets a MinilabOutput with no dictionary, which
                // yields an empty group.
                if (resultList.All(p => p.Type != type))
                    resultList.Add(new MinilabOutput
                    {
                        Type = type
                    });
            }

            return resultList.OrderBy(p => p.Type).ToList();
        }


        private void ClearRemovedOutputs(List<MinilabOutput> minilabs)
        {
            var keys = minilabs.Select(k => k.Type.ToString()).ToList();

            // Materialised with ToList, so that removing groups does not modify the collection
            // while it is being enumerated.
            var counters =
                outputsViewData.Outputses.Where(p => !keys.Contains(p.Type)).ToList();
            foreach (var counter in counters) outputsViewData.Outputses.Remove(counter);
        }

        /// <summary>
        /// Only the first item with this name, in the first group holding one, is removed.
        /// </summary>
        private void RemoveMinilab(string name)
        {
            foreach (var output in outputsViewData.Outputses)
            {
                var o = output.OutputItems.Where(p => p.Name == name).FirstOrDefault();
                if (o != null)
                {
                    output.OutputItems.Remove(o);
                    return;
                }
            }
        }

        private void SelectOutputItem(KeyValuePair<string, object> itemName)
        {
            // The pair's value is a type marker. typeof(Output) means the key is a group name, and
            // any other value means it is an item name.
            if (Equals(itemName.Value, typeof(Output)))
            {
                var selectedOutput = GroupView.Items.Cast<Output>().Where(item => item.OutputName == itemName.Key)
                    .FirstOrDefault();
                if (selectedOutput != null) selectedOutput.IsSelected = true;
            }
            else
            {
                foreach (var item in GroupView.Items)
                {
                    var foundItem = ((Output)item).OutputItems.Where(outputItem => outputItem.Name == itemName.Key)
                        .FirstOrDefault();
                    if (foundItem == null) continue;
                    // Clearing the parent first fires its deselection, so the item's selection
                    // event arrives last and sets the detail.
                    foundItem.Parent.IsSelected = false;
                    foundItem.IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Groups are checked before items. The result holds a name and the matching type marker,
        /// and is null when nothing is selected.
        /// </summary>
        private KeyValuePair<string, object>? FindSelected()
        {
            var item1 = GroupView.Items.Cast<Output>().Where(item => item.IsSelected).FirstOrDefault();
            if (item1 != null) return new KeyValuePair<string, object>(item1.OutputName, typeof(Output));

            foreach (var item in GroupView.Items)
            {
                var selectedItem = ((Output)item).OutputItems.Where(outputItem => outputItem.IsSelected)
                    .FirstOrDefault();
                if (selectedItem != null) return new KeyValuePair<string, object>(selectedItem.Name, typeof(OutputItem));
            }

            return null;
        }


        /// <summary>
        /// Selecting a group clears the detail. Selecting or deselecting an item always sets its
        /// parent as SelectedOutput, and only a selected item sets the detail.
        /// </summary>
        private void GetSelected_selectedEvent(GetSelected.OutputEvent outputEvent)
        {
            var item = outputEvent.Object;
            if (item is Output)
            {
                var o = item as Output;
                if (o.IsSelected)
                {
                    outputsViewData.SelectedOutput = o;
                    outputsViewData.SelectedOutputDetail = null;
                }
                else
                {
                    outputsViewData.SelectedOutput = null;
                }
            }
            else if (item is OutputItem)
            {
                var o = item as OutputItem;
                outputsViewData.SelectedOutput = o.Parent;

                if (o.IsSelected)
                {
                    outputsViewData.SelectedOutputDetail = o;
                }
                else
                {
                    outputsViewData.SelectedOutputDetail = null;
                }
            }
        }

        private async void ButtonBaseAddOutput_OnClick(object sender, RoutedEventArgs e)
        {
            // The selection is captured before the edit callback runs, so the reload can reselect
            // it afterwards.
            var s = FindSelected();
            onOutputsEdit?.Invoke(this);
            await LoadMinilabs(true, s);
        }

        private async void SettingsMinilab_OnNameEvent(object sender, OutputNameSettings.NameEventArgs eventargs)
        {
            switch (eventargs.Change)
            {
                case ChangeValue.Add:
                    var rtn = new KeyValuePair<string, object>(eventargs.Item, typeof(OutputItem));

                    // Only an add raised by an OutputNameSettings reloads the tree and signals a
                    // change.
                    if (sender is OutputNameSettings)
                    {
                        await LoadMinilabs(true, rtn);
                        onOutputsChanged?.Invoke(this, true);
                    }

                    break;
                case ChangeValue.Delete:
                    // The item is removed from the tree in place, with no reload. Its group is
                    // selected in its place, so the page no longer shows the deleted output.
                    var deleted = outputsViewData.SelectedOutputDetail;
                    RemoveMinilab(eventargs.Item);
                    // The group is selected only when the removed item was the one being shown in
                    // detail.
                    if (deleted != null && deleted.Name == eventargs.Item)
                    {
                        deleted.IsSelected = false;
                        deleted.Parent.IsSelected = true;
                    }
                    onOutputsChanged?.Invoke(this, true);

                    break;

                // A rename is only signalled here. The tree is not reloaded.
                case ChangeValue.Rename:
                    onOutputsChanged?.Invoke(this, true);
                    break;

                case ChangeValue.Folder:
                    break;
            }
        }
    }
}
