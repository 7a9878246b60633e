// Stand-in for AtxTokenMgn of the native crypto toolkit LORLEMEXLib: loads a PKCS#11 driver and
// lists the slots that hold a token, through Pkcs11Interop.
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace LORLEMEXLib
{
    public class AtxTokenMgn
    {
        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        /// <summary>The loaded drivers by their handle, and the driver loaded last.</summary>
        internal static readonly Dictionary<int, IPkcs11Library> Libraries = new Dictionary<int, IPkcs11Library>();
        internal static IPkcs11Library LastLoaded;
        private static readonly Dictionary<string, int> handles = new Dictionary<string, int>();

        private string driver;

        public int hlib { get; private set; }

        /// <summary>Loads the driver, or takes it as it is where it is loaded already.</summary>
        public void Init(string p11Driver)
        {
            int handle;
            if (!handles.TryGetValue(p11Driver, out handle))
            {
                IPkcs11Library library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, p11Driver, AppType.MultiThreaded);
                handle = Libraries.Count == 0 ? 1 : Libraries.Keys.Max() + 1;
                Libraries[handle] = library;
                handles[p11Driver] = handle;
            }
            driver = p11Driver;
            hlib = handle;
            LastLoaded = Libraries[handle];
        }

        public int GetSlotsCnt()
        {
            return Slots().Count;
        }

        public object[] GetSlots()
        {
            return Slots().Select(slot => (object)(int)slot.SlotId).ToArray();
        }

        public int GetSlot(int index)
        {
            return (int)Slots()[index].SlotId;
        }

        /// <summary>Unloads the driver, where one was loaded.</summary>
        public void FreeLibrary()
        {
            if (driver == null)
            {
                return;
            }
            Libraries[hlib].Dispose();
            if (LastLoaded == Libraries[hlib])
            {
                LastLoaded = null;
            }
            Libraries.Remove(hlib);
            handles.Remove(driver);
            driver = null;
        }

        public void Final()
        {
            driver = null;
            hlib = 0;
        }

        private List<ISlot> Slots()
        {
            return Libraries[hlib].GetSlotList(SlotsType.WithTokenPresent);
        }
    }
}
