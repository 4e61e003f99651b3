/*
 * Writes into a shared SaveState during Collect and reads from it in Restore.
 */
namespace Beldavik.Saving
{
    public interface ISaveDataCollector
    {
        void Collect(SaveState saveState, SavePass savePass);
        void Restore(SaveState saveState);
    }
}
