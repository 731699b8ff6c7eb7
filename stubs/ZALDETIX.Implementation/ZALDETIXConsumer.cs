// Stand-in for the ZALDETIXConsumer client library and the M.U.C server it connects to, which
// can't be had here. It does the server's work in-process: it keeps the list of SIP addresses
// registered with a Lync endpoint. Only the members that the service calls.
namespace ZALDETIX.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a consumer of the M.U.C server.
    /// </summary>
    public class ZALDETIXConsumer
    {
        private readonly object _lock = new object();
        private readonly List<string> _sipAddresses = new List<string>();
        private Action<ZALDETIXSessionStateChangedEvent> _sessionStateChanged;
        private bool _started;
        private bool _authenticationAsked;

        public enum ZALDETIXSessionState
        {
            AuthenticationRequired,
            AuthenticationPassed
        }

        public enum ZALDETIXSessionContext
        {
            LyncFrontEnd
        }

        /// <summary>
        /// Raised when the session changes state. After Start the session asks to be signed in,
        /// on another thread, once a handler is attached.
        /// </summary>
        public event Action<ZALDETIXSessionStateChangedEvent> SessionStateChanged
        {
            add
            {
                lock (this._lock)
                {
                    this._sessionStateChanged += value;
                    this.AskForAuthentication();
                }
            }

            remove
            {
                lock (this._lock)
                {
                    this._sessionStateChanged -= value;
                }
            }
        }

        /// <summary>
        /// Raised with the whole list of registered SIP addresses whenever it changes.
        /// </summary>
        public event Action<string[]> XLyncUnsolicitedSipAddressList;

        public void Start(string host, int port, bool reconnect, int timeout)
        {
            lock (this._lock)
            {
                this._started = true;
                this.AskForAuthentication();
            }
        }

        public void Stop()
        {
            lock (this._lock)
            {
                this._started = false;
                this._authenticationAsked = false;
            }
        }

        /// <summary>
        /// Sign-in stand-in: every sign-in passes for the given context.
        /// </summary>
        public void BeginAuthentication(ZALDETIXSessionContext context, string application, string user, string password, int timeout)
        {
            this.RaiseSessionStateChanged(ZALDETIXSessionState.AuthenticationPassed, context);
        }

        public IAsyncResult BeginXLyncSipAddressList(AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => this.GetSipAddresses(), state);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        public string[] EndXLyncSipAddressList(IAsyncResult asyncResult)
        {
            return ((Task<string[]>)asyncResult).Result;
        }

        /// <summary>
        /// Adds the SIP address once, or removes it, and pushes the whole list to the consumer.
        /// </summary>
        public void XLyncSipRegister(string sipAddress, string endpoint, bool register)
        {
            string[] list;
            lock (this._lock)
            {
                if (!register)
                    this._sipAddresses.Remove(sipAddress);
                else if (!this._sipAddresses.Contains(sipAddress))
                    this._sipAddresses.Add(sipAddress);
                list = this._sipAddresses.ToArray();
            }

            this.XLyncUnsolicitedSipAddressList?.Invoke(list);
        }

        private string[] GetSipAddresses()
        {
            lock (this._lock)
            {
                return this._sipAddresses.ToArray();
            }
        }

        // Called under the lock.
        private void AskForAuthentication()
        {
            if (this._started && this._sessionStateChanged != null && !this._authenticationAsked)
            {
                this._authenticationAsked = true;
                this.RaiseSessionStateChanged(ZALDETIXSessionState.AuthenticationRequired, default(ZALDETIXSessionContext));
            }
        }

        private void RaiseSessionStateChanged(ZALDETIXSessionState state, ZALDETIXSessionContext context)
        {
            var e = new ZALDETIXSessionStateChangedEvent { SessionState = state, SessionContext = context, Consumer = this };
            ThreadPool.QueueUserWorkItem(_ => this._sessionStateChanged?.Invoke(e));
        }

        /// <summary>
        /// Represents a change of the session's state.
        /// </summary>
        public class ZALDETIXSessionStateChangedEvent
        {
            public ZALDETIXSessionState SessionState { get; internal set; }

            public ZALDETIXSessionContext SessionContext { get; internal set; }

            public ZALDETIXConsumer Consumer { get; internal set; }
        }
    }
}
