/*
 * Abstract base for worker settings: a terminal ID plus subclass-defined Save and Load.
 */
namespace Shared
{
    public abstract class _WorkerSettings
    {
        public int TerminalID = 0;

        abstract public void Save();
        abstract public void Load();
    }
}
