/*
 * Ties each derived object to the server's lifetime: construction takes a lock and finalization
 * releases it.
 */
using System.Runtime.InteropServices;
using IxsaTro;

namespace IxsaTro {
    [ComVisible(false)]
    public class ReferenceCountedObject {
        public ReferenceCountedObject() {
            ABBCOMServer.Instance.Lock();
        }
        ~ReferenceCountedObject() {
            ABBCOMServer.Instance.Unlock();
        }
    }
}
