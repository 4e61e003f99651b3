/*
 * Saves the list of input configurations together with the default configuration string.
 */
using System.Collections.Generic;

namespace TeamUtility.IO
{
    public interface IInputSaver
    {
        void Save(List<InputConfiguration> inputConfigurations, string defaultConfiguration);
    }
}
