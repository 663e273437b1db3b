using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seltevik.Core
{
    // base of the serializable models that report property changes to the screens
    [Serializable]
    public abstract class BaseInpcProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// The attribute targets the event's backing field, so subscribed handlers are not
        /// serialized together with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
