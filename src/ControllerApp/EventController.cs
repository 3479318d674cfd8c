/*
 * Singleton that passes device events to the action controller. Update forwards each event at
 * once, under the shared lock, and a polling loop drains a queue the same way. Two flags filter
 * both paths: eventEnableFlag off drops everything, and selectEventEnableFlag off lets only
 * TEST_COMPLETE, SET_IP_REFERENCE and RQuickTestFiberAdapterSerialMismatch through.
 * GetActionController must be called before events arrive, because forwarding dereferences the
 * stored controller.
 */
using System.Windows.Forms;
using Sigma.Model.ObserverPattern;
using Sigma.Model.Data;
using System.Threading;
using System.Collections.Generic;

namespace Sigma.Controller
{
	public interface IEventController
	{
		void GetActionController (AbstractGenericActionController abstractActionController);
		void StartEventMonitoring ();
		void StopEventMonitoring();
	}

	/* Events  */
	public class EventController: IEventController, IObserverEvent, IEventRestriction
	{		
		private const bool THREADEDCALLTOCONTROLLEREVENT = false;

		private static EventController mEventController = null;
		private static readonly object mLockobject = new object();

		private Queue<DalrovoEventId> mQueueDalrovoEventId;

		AbstractGenericActionController mAbstractActionController;

		private Thread mThread;
		volatile private bool eventThreadStarted;

		private bool eventEnableFlag = true;
		private bool selectEventEnableFlag = true;

		private EventController()
		{
		}

		/// <summary>
		/// The single instance is created lazily under mLockobject, and the private constructor
		/// prevents others.
		/// </summary>
		public static EventController getUniqueInstance()
		{
			lock (mLockobject) {
				if (mEventController == null) {
					mEventController = new EventController ();
				}
			}

			return mEventController;
		}

		public void Update (DalrovoEventId id)
		{
			// The handler runs while mLockobject is held, so event handling is serialized with
			// other Update calls and with queue reads.
			lock (mLockobject) {
				if (eventEnableFlag) {
					if (selectEventEnableFlag) {
						mAbstractActionController.ControllerOps_ActOnEvent (id);                         
					} else if (id == DalrovoEventId.TEST_COMPLETE || id == DalrovoEventId.SET_IP_REFERENCE || id == DalrovoEventId.RQuickTestFiberAdapterSerialMismatch) {						
						mAbstractActionController.ControllerOps_ActOnEvent (id);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for an empty queue so the loop can tell "no event" from a real id.
		/// </summary>
		private DalrovoEventId? GetEventId()
		{
			lock (mLockobject) {
				if (mQueueDalrovoEventId.Count != 0) {
					return mQueueDalrovoEventId.Dequeue ();
				} else {					
					return null;				
				}
			}
		}

		public void GetActionController(AbstractGenericActionController abstractActionController)
		{
			mAbstractActionController = abstractActionController;
		}

		public void StartEventMonitoring()
		{				
		}

		public void StopEventMonitoring()
		{			
		}

		/// <summary>
		/// Polls every 500 ms and dequeues only while the controller reports ready, so events wait
		/// in the queue until then.
		/// </summary>
		private void eventThreadLoop() 
		{
			while (eventThreadStarted) 
			{
				if (this.mAbstractActionController.ControllerOps.IsControllerReadyToReceiveEvents()) 
				{
					var nullableDalrovoEventId = GetEventId ();

					if (nullableDalrovoEventId != null ) {												   						
						var dalrovoEventId = ((DalrovoEventId)nullableDalrovoEventId);

						if (eventEnableFlag) {
							if (selectEventEnableFlag) {
								mAbstractActionController.ControllerOps_ActOnEvent (dalrovoEventId);
							} else if (dalrovoEventId == DalrovoEventId.TEST_COMPLETE || dalrovoEventId == DalrovoEventId.SET_IP_REFERENCE || dalrovoEventId == DalrovoEventId.RQuickTestFiberAdapterSerialMismatch) {
								mAbstractActionController.ControllerOps_ActOnEvent (dalrovoEventId);
							}
						}
					}
				}

				Thread.Sleep(500);
			}
		}

        /// <summary>
        /// The flags are written without the lock, but Update reads them inside it.
        /// </summary>
        public void SetEventEnableFlag(bool b)
        {
            this.eventEnableFlag = b;
        }

		public void SetSelectEventEnableFlag(bool b)
		{
			this.selectEventEnableFlag = b;
		}

	}
}
