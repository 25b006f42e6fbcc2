/*
 * Manages event subscriptions on a COM object's connection point container. The constructor only
 * stores the container, and Init looks up one connection point and creates the list of sink
 * helpers whose cookies are later used to disconnect. Dispose and the finalizer both go through
 * Release, which unadvises every recorded sink and releases the connection point.
 */
namespace DWCTRLLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;


    [TypeLibType(TypeLibTypeFlags.FHidden)]
    internal sealed partial class _DDwCtrlEvents_EventProvider : _DDwCtrlEvents_Event, IDisposable {

        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
        private void Init() {
            IConnectionPoint tmp = null; 
            Guid g;
			// The GUID given to FindConnectionPoint selects which outgoing event interface's
			// connection point the container returns.
			g = new Guid(new byte[] {0xB6, 0x02, 0x97, 0x02, 0xAD, 0x2C, 0xD4, 0x11, 0x86, 0x66, 0x00, 0xE0, 0x29, 0x3E, 0x68, 0x95});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out tmp);
            this.m_ConnectionPoint = (IConnectionPoint)tmp;
            this.m_aEventSinkHelpers = new ArrayList();
        }
        public _DDwCtrlEvents_EventProvider(Object RCWObject) {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)RCWObject;
        }
        
        ~_DDwCtrlEvents_EventProvider() {
            this.Release();
        }

        public void Dispose() {
            this.Release();
            // Suppressing after the explicit release keeps the finalizer from running again
            // on collection.
            GC.SuppressFinalize(this);
        }

        private void Release() {
            try {
                // Setting these fields to null at the end makes a second call, such as Dispose
                // followed by the finalizer, skip this block.
                if (this.m_ConnectionPoint != null) {
                    foreach (_DDwCtrlEvents_SinkHelper sink in this.m_aEventSinkHelpers) {
                        // Each helper's stored cookie is what Unadvise needs to disconnect that
                        // particular sink.
                        this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            catch (Exception) {
            }
        }
    }

}
