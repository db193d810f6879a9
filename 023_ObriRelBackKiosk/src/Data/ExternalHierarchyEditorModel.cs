/*
 * Holds the editable state of an external hierarchy tree for data binding: the list of tree items,
 * an optional last revision time, and a change flag whose setter notifies listeners through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using Get.KioskData;

namespace ObriRel.Back.Kiosk.Data
{
    class ExternalHierarchyEditorModel : INotifyPropertyChanged
    {
        public BindingList<ExternalHierarchyTreeItem> TreeItems { get; set; }

        public DateTime? LastRevision { get; set; }

        private bool isChanged;
        public bool IsChanged
        {
            get
            {
                return this.isChanged;
            }
            set
            {
                // The event is raised on every set, even when the new value equals the old one.
                this.isChanged = value;
                FirePropertyChanged("IsChanged");
            }
        }

        public ExternalHierarchyEditorModel()
        {
            // TreeItems starts empty rather than null.
            this.TreeItems = new BindingList<ExternalHierarchyTreeItem>();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
