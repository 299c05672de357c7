using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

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
        public int OWNER { get; set; } = (int)myGlobals.EDataSource.DATA_SOURCE_NA;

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
            // For byte[] this compares references only, so SetBytes checks the content before
            // calling here.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            // The value is stored and notified for every writer; only the flagging depends on
            // OWNER.
            return UserEdit();
        }

        /// <summary>
        /// Tells the parent of a user edit (OWNER == -1); returns whether it was one.
        /// </summary>
        protected bool UserEdit()
        {
            if (OWNER != (int)myGlobals.EDataSource.DATA_SOURCE_NA)
            {
                return false;
            }
            parent?.triggerChange(this);
            return true;
        }

        /// <summary>
        /// A copy of value cut or padded with 0 to length bytes.
        /// </summary>
        protected static byte[] Fit(byte[] value, int length)
        {
            byte[] bytes = new byte[length];
            // Fit([1,2,3], 2) gives [1,2] and Fit([1], 3) gives [1,0,0]. A null value is not
            // accepted.
            Array.Copy(value, bytes, Math.Min(length, value.Length));
            return bytes;
        }

        /// <summary>
        /// value without '\0', cut to at most length UTF-8 bytes (the room the upload frame gives it).
        /// </summary>
        protected static string FitText(string value, int length)
        {
            string text = (value ?? "").Replace("\0", "");
            // The text is trimmed from the end until it fits. For example, "ABCDEFGHÄ" is 10 UTF-8
            // bytes; with a length of 8 it becomes "ABCDEFGH".
            while (Encoding.UTF8.GetByteCount(text) > length)
            {
                // A trailing low surrogate is removed together with its high surrogate, so no lone
                // half of a pair is left.
                text = text.Substring(0, text.Length - (char.IsLowSurrogate(text[text.Length - 1]) ? 2 : 1));
            }
            return text;
        }

        /// <summary>
        /// A raw fixed-length store: keeps value fitted to length bytes when its content differs and notifies;
        /// returns true when the user made the change (as Set).
        /// </summary>
        protected bool SetBytes(ref byte[] field, byte[] value, int length, [CallerMemberName] string name = null)
        {
            byte[] bytes = Fit(value, length);
            // Bytes is a new array, so once the content differs Set always stores and notifies.
            return !bytes.SequenceEqual(field) && Set(ref field, bytes, name);
        }

        /// <summary>
        /// A fixed-length byte collection: values at or above the limit become 0; an element write that really
        /// changes it is passed on; Show sets an element (from the store behind it) without passing it on.
        /// </summary>
        protected sealed class Bytes : ObservableCollection<byte>
        {
            private readonly int limit;
            private readonly Action<int, byte> changed;

            public Bytes(int count, int limit, Action<int, byte> changed) : base(new byte[count])
            {
                this.limit = limit;
                this.changed = changed;
            }

            protected override void SetItem(int index, byte item)
            {
                byte old = this[index];
                // A value at or above the limit is stored as 0; with a limit of 255, writing 255
                // stores 0.
                base.SetItem(index, item < limit ? item : (byte)0);
                // The check runs after the clamp, so writing an out-of-range value over an
                // existing 0 is no change and the callback is not called.
                if (this[index] != old)
                {
                    changed(index, this[index]);
                }
            }

            public void Show(int index, byte item)
            {
                // This bypasses both the limit and the callback, so stored values can be shown
                // without being flagged as edits.
                if (this[index] != item)
                {
                    base.SetItem(index, item);
                }
            }
        }
    }
}
