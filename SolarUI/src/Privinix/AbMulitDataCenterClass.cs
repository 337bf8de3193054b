/*
 * Base for polled device objects. A subclass drives one link object from ProcessRun, one step per
 * call, and reports its readings and status through the shared fields here. Setting IsConnect is
 * where connection changes are announced. On a drop it first runs the subclass's ClearData, then
 * DisConnectEvent; on a rise it fires ConnectEvent. Writing the same value again fires nothing.
 */
namespace Privinix {
    public abstract class AbMulitDataCenterClass {
        protected ModelClass _ConnectObj;
        protected bool _MachineConnect = false;
        protected int _priority = 1;
        protected int _priorityTank = 0;
        //System State
        protected bool _IHaveCommand = false;
        protected int _ID = 1; //0 reserved for Boradcase
        protected bool _IsConnect = false;
        private string _MyName = "";
        public bool Debug = false;
        public bool DoneAll = false;
        public string CommandResultMessage = "";
        public abstract void ProcessRun();
        /// <summary>
        /// Called from the IsConnect setter on every change from true to false.
        /// </summary>
        public abstract void ClearData();
        public int Priority {
            get { return _priority; }
            set { _priority = value; }
        }
        public int PriorityTank {
            get { return _priorityTank; }
            set { _priorityTank = value; }
        }

        public ModelClass ConnectObj {
            get { return _ConnectObj; }
            set { _ConnectObj = value; }
        }
        public bool HaveCommand {
            get { return _IHaveCommand; }
            set { _IHaveCommand = value; }
        }
        public int ID {
            get { return _ID; }
            set { _ID = value; }
        }
        public string Name {
            get { return _MyName; }
            set { _MyName = value; }
        }
        public bool IsConnect {
            get { return _IsConnect; }
            set {
                // The new state is set first, so handlers read it. On a drop, readings are
                // cleared before DisConnectEvent fires, so handlers see zeroed data.
                bool WasConnect = _IsConnect;
                _IsConnect = value;
                if (WasConnect && !value) { //True 到False
                    ClearData();
                    if (DisConnectEvent != null)
                        DisConnectEvent(this);
                }
                if (!WasConnect && value) { //False 到True
                    if (ConnectEvent != null)
                        ConnectEvent(this);
                }
            }
        }
        public event ShowMsgDelegate ShowMsgEvent;
        /// <summary>
        /// These are plain public delegate fields, not events. Assigning with = replaces any
        /// handler attached earlier, and outside code can call them directly.
        /// </summary>
        public ConnecyDelegate ConnectEvent;
        public DisConnecyDelegate DisConnectEvent;

        /// <summary>
        /// Drops the message silently when nothing is subscribed to ShowMsgEvent.
        /// </summary>
        protected void ShowMsg(string Msg) {
            if (ShowMsgEvent != null)
                ShowMsgEvent(Msg);
        }
    }
}
