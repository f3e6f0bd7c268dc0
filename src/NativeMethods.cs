/*
 * Binds, via P/Invoke, a native library function that writes the primary store identifier into a
 * caller-supplied text buffer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Dazzle.PNAgent
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The caller allocates the StringBuilder; Unicode marshaling passes it to native code as a
        /// writable wide-character buffer.
        /// </summary>
        [DllImport("ReceiverShim.dll", EntryPoint = "GetPrimaryStore", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public extern static void GetPrimaryStore([MarshalAs(UnmanagedType.LPWStr)] StringBuilder primaryStoreID, int size);

    }
}
