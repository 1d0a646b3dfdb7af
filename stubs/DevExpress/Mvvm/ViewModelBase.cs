// Stand-in for DevExpress.Mvvm.ViewModelBase: the base of the product's view models.
namespace DevExpress.Mvvm
{
    public abstract class ViewModelBase : BindableBase
    {
    }
}
