using System.Collections.Generic;
using System.Linq;

namespace Rennonex
{
    /// <summary>
    /// Keeps the objects whose state is saved when the program exits.
    /// </summary>
    public class ApplicationStateManager
    {
        private readonly List<IPreservable> _objects = new List<IPreservable>();

        public static ApplicationStateManager Instance { get; } = new ApplicationStateManager();

        public void AddObject(IPreservable preservable)
        {
            // Duplicates by Equals are ignored, so no object saves twice in one call.
            if (!_objects.Contains(preservable))
            {
                _objects.Add(preservable);
            }
        }

        public void SaveState()
        {
            // Objects with NeedToSerialize false are skipped; the rest save in the order they were
            // added.
            foreach (var preservable in _objects.Where(o => o.NeedToSerialize))
            {
                preservable.SaveState();
            }
        }
    }
}
