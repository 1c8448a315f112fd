using System.Windows.Input;
using Soltemex.DroidBuilder.Common;

namespace Soltemex.DroidBuilder
{
    /// <summary>
    /// Base of the view models shown as tabs.
    /// </summary>
    public abstract class ViewModelBase : NotifyPropertyChangedObject
    {
        private string _name;

        protected ViewModelBase(bool isReadOnly, bool isModified, bool isClosable)
        {
            IsReadOnly = isReadOnly;
            IsModified = isModified;
            IsClosable = isClosable;
        }

        public bool IsReadOnly { get; private set; }

        public bool IsModified { get; private set; }

        public bool IsClosable { get; private set; }

        /// <summary>
        /// Get or set the tab header.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Get or set the command that closes the tab, set by the shell.
        /// </summary>
        public ICommand CloseCommand { get; set; }
    }
}
