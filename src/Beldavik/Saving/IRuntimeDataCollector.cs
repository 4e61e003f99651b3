/*
 * Collects runtime state into a RuntimeStorage for a given SavePass and restores it later.
 */
namespace Beldavik.Saving
{
    public interface IRuntimeDataCollector
    {
        RuntimeStorage Collect(SavePass savePass);
        void Restore(RuntimeStorage saveData);
    }
}
