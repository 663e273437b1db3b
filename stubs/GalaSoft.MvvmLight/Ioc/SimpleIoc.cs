// Stand-in for MvvmLight's SimpleIoc: nothing of it is called; it gives the GalaSoft.MvvmLight.Ioc namespace that files import.
namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>
    /// Empty here, while MvvmLight's SimpleIoc has Default, Register and GetInstance.
    /// </summary>
    public class SimpleIoc
    {
    }
}
