/*
 * Contravariant contract for attempting view initialization during construction, reporting
 * success.
 */
namespace Yandex.MVVM.Interfaces
{
    public interface IViewInitializer<in TView>
    {
        bool TryInitializeInConstructor(TView view);
    }
}
