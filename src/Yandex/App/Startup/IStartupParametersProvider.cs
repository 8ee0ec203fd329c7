/*
 * Contract that produces a name-to-value map of startup parameters.
 */
using System.Collections.Generic;

namespace Yandex.App.Startup
{
    public interface IStartupParametersProvider
    {
        Dictionary<string, object> GetStartupParameters();
    }

}
