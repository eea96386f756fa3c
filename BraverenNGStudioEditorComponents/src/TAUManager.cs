using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// The objects that test automation (TAU) reaches by name, such as "ImportModel" and the current
    /// "ImportSourceModel". Registering a name again replaces the object held under it.
    /// </summary>
    public static class TAUManager
    {
        private static readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public static void RegisterObject(string name, object obj)
        {
            lock (_objects)
            {
                _objects[name] = obj;
            }
        }

        public static void UnregisterObject(string name)
        {
            lock (_objects)
            {
                _objects.Remove(name);
            }
        }
    }
}
