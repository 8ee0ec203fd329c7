/*
 * Makes PromolibInitializer the type argument of IocSingleton; the attribute marks the class as
 * used without direct references.
 */
using JetBrains.Annotations;
using Yandex.Ioc;

namespace Yandex.Promolib
{
    [UsedImplicitly]
    public class PromolibBootstrapper : IocSingleton<PromolibInitializer>
    {
    }
}
