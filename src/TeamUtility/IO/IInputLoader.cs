/*
 * Loads the input configurations and a default configuration string through out parameters.
 */
using System.Collections.Generic;

namespace TeamUtility.IO
{
    public interface IInputLoader
    {
        void Load(out List<InputConfiguration> inputConfigurations,
                  out string defaultConfig);
    }
}
