/*
 * Shows the names that a subclass supplies as a borderless list, dropped down under a property
 * grid entry, and returns the clicked name as the property's new value. Subclasses supply only
 * Names, and this class handles the drop-down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace com.bratanix
{
    /// <summary>
    /// Drop-down επιλογής ονόματος από λίστα στο Property Grid
    /// </summary>
    public abstract class ListSelectionEditor : UITypeEditor
    {
        /// <summary>
        /// Τα ονόματα προς επιλογή
        /// </summary>
        protected abstract IEnumerable<string> Names { get; }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.DropDown;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (service == null)
                return value;
            using (var list = new ListBox { BorderStyle = BorderStyle.None })
            {
                foreach (string name in Names)
                    list.Items.Add(name);
                list.SelectedItem = value;
                // DropDownControl does not return until the drop-down closes, so closing it on
                // click lets one click pick a name and finish the edit.
                list.Click += (s, e) => service.CloseDropDown();
                service.DropDownControl(list);
                // If the current value was not in the list, or nothing was clicked, SelectedItem
                // is null and the old value is kept.
                return list.SelectedItem ?? value;
            }
        }
    }
}
