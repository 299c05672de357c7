using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Smart_Switch
{
    /// <summary>
    /// Shared base of the device data classes: who writes (OWNER), PropertyChanged, and the flagging of user edits.
    /// </summary>
    public abstract class clDataBase : INotifyPropertyChanged
    {
        protected readonly MainWindow parent;

        protected clDataBase(MainWindow parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// -1 (myGlobals.EDataSource.DATA_SOURCE_NA): a write comes from the user;
        /// any other value: from the device, a profile or the program, and is not flagged.
        /// </summary>
        public int OWNER { get; set; } = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Stores the value and notifies when it changes. Returns true when the user made the change
        /// (OWNER == -1): the parent has then been told, and the caller sets its change flag.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return UserEdit();
        }

        /// <summary>
        /// Tells the parent of a user edit (OWNER == -1); returns whether it was one.
        /// </summary>
        protected bool UserEdit()
        {
            if (OWNER != -1)
            {
                return false;
            }
            parent?.triggerChange(this);
            return true;
        }
    }
}
