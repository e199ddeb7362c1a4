// Host stand-in: the host's COM helpers. The running-object table is a plain dictionary that
// the example (or a test) fills with stand-in objects under their ProgIDs.
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        /// <summary>The HRESULT that GetActiveObject fails with when no such object is running.</summary>
        public const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        static readonly ConcurrentDictionary<string, object> runningObjects = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterActiveObject(string progId, object instance) => runningObjects[progId] = instance;

        public static object GetActiveObject(string progId)
        {
            if (runningObjects.TryGetValue(progId, out var instance))
                return instance;
            throw new COMException($"Operation unavailable (no running object registered as {progId})", MK_E_UNAVAILABLE);
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        /// <summary>A late-bound view of the object: its members are read and called by reflection.</summary>
        public static dynamic ToDynamicWrapper(object instance) => new ReflectionDynamicWrapper(instance);

        sealed class ReflectionDynamicWrapper : DynamicObject
        {
            const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            readonly object instance;

            public ReflectionDynamicWrapper(object instance) =>
                this.instance = instance ?? throw new ArgumentNullException(nameof(instance));

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = instance.GetType().InvokeMember(binder.Name, Public | BindingFlags.GetProperty | BindingFlags.GetField, null, instance, null);
                return true;
            }
        }
    }
}
