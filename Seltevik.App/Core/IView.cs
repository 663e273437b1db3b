/*
 * Views implement ViewChanged to react when it is called.
 */
namespace Seltevik.App.Core
{
    public interface IView
    {
        void ViewChanged();
    }
}
