/*
 * Wraps the stored business names for data binding. The list property reads every name from the
 * data layer on each get and wraps each one in MyBusinessNameClass, whose ShortName and IsSelected
 * setters write straight to the store. An edit on any wrapped item is passed on as a change of
 * SelectedBusinessNameClass, so one listener on this view hears them all. DeleteAll empties the
 * store and asks bindings to read the list again.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using OMInterfaces.Interfaces;
using OMSqlite2020a;
using System.ComponentModel;

namespace MainSettings.BusinessNames
{
    public class BusinessNamesView : INotifyPropertyChanged
    {
        readonly IBusinessName _businessNameData = new BusinessNameData();
        private MyBusinessNameClass _selectedBusinessNameClass;

        /// <summary>
        /// Each get builds new wrapper objects and subscribes this view to each of them, so the
        /// items returned by one get are not the objects returned by an earlier one.
        /// </summary>
        public List<MyBusinessNameClass> Businessnames
        {
            get
            {
                List<OMInterfaces.Interfaces.BusinessNameClass> bns = _businessNameData.GetBusinessnames();
                var mybns = new List<MyBusinessNameClass>();
                foreach (var x in bns)
                {
                    var mybn = new MyBusinessNameClass(x);
                    mybn.PropertyChanged += BusinessName_PropertyChanged;
                    mybns.Add(mybn);
                }
                return mybns;
            }
        }

        public bool IsChanged { get; set; }

        /// <summary>
        /// An edit of any property on any item is reported under the single name
        /// SelectedBusinessNameClass, whatever was changed.
        /// </summary>
        private void BusinessName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Notify("SelectedBusinessNameClass");
        }

        public MyBusinessNameClass SelectedBusinessNameClass
        {
            get
            {
                return _selectedBusinessNameClass;
            }
            set
            {
                if (_selectedBusinessNameClass == value)
                {
                    return;
                }

                _selectedBusinessNameClass = value;
                Notify("SelectedBusinessNameClass");
            }
        }

        /// <summary>
        /// Raising Businessnames makes bound lists call the getter again, which then reads the
        /// store after the delete. The notification is raised whether or not the delete succeeded.
        /// </summary>
        public bool DeleteAll()
        {
          bool deleted = _businessNameData.Delete();
          Notify("Businessnames");
          return deleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    public sealed class MyBusinessNameClass : BusinessNameClass, INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _shortName;

        public override string ShortName
        {
            get => _shortName;
            set
            {
                if (value == _shortName)
                {
                    return;
                }
                
                // The new short name is written to the store first and kept only if that write
                // reports success. The change is raised in both cases, so after a failed write a
                // bound field reads back the old value.
                if (((IBusinessName)new BusinessNameData()).SetShortName(this.ID, value))
                {
                    _shortName = value;
                }
                OnPropertyChanged();
            }
        }

        public override bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                
                // The same write-then-keep rule as ShortName, stored through SetIsEnabled.
                if (((IBusinessName)new BusinessNameData()).SetIsEnabled(ID, value))
                {
                    _isSelected = value;
                }
                OnPropertyChanged();
            }
        }

        public MyBusinessNameClass(BusinessNameClass businessNameClass)
        {
            ID = businessNameClass.ID;
            Name = businessNameClass.Name;
            Code = businessNameClass.Code;
            // The backing fields are set directly, so building a wrapper does not write its values
            // back to the store.
            _shortName = businessNameClass.ShortName;
            _isSelected = businessNameClass.IsSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
