using System;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Runs a piece of work (_Run) and then its UI part (_RunAfter), and reports the outcome through events.
    /// Run works on the caller's thread; BeginRun works on a background thread and reports on the caller's thread.
    /// </summary>
    public abstract class AsyncWorker<TParam, TResult>
    {
        #region Fields

        private static readonly ILog s_log = LogManager.GetLogger(typeof(AsyncWorker<TParam, TResult>));

        /// <summary>
        /// where the events are raised (null: on the working thread)
        /// </summary>
        private SynchronizationContext m_context;

        private volatile bool m_ifCancel;
        private volatile bool m_inProgress;

        #endregion

        #region Delegates and events

        public delegate void WorkerCompletedDelegate(object sender, bool ifSuccessful, TResult ret);
        public delegate void WorkerExceptionDelegate(object sender, Exception ex);
        public delegate void WorkerProgressDelegate(object sender, long current, long total, string message);

        public event WorkerCompletedDelegate WorkerCompleted;
        public event WorkerExceptionDelegate WorkerException;
        public event WorkerProgressDelegate WorkerProgress;

        #endregion

        #region Work

        /// <summary>
        /// the work itself
        /// </summary>
        protected abstract TResult _Run(TParam param);

        /// <summary>
        /// the part done on the caller's thread once the work is done
        /// </summary>
        protected virtual TResult _RunAfter(TResult ret)
        {
            return ret;
        }

        /// <summary>
        /// runs the worker on the caller's thread
        /// </summary>
        public void Run(TParam param)
        {
            Run(param, false, false, null);
        }

        /// <summary>
        /// runs the worker on the caller's thread
        /// </summary>
        public void Run(TParam param, bool ifShowProgress, bool ifCancelable, Form owner)
        {
            m_context = null;
            Start();

            TResult ret;
            try
            {
                ret = _Run(param);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }
            Complete(ret);
        }

        /// <summary>
        /// runs the work on a background thread; _RunAfter and the events come on the caller's thread
        /// </summary>
        public void BeginRun(TParam param, bool ifShowProgress, bool ifCancelable, Form owner)
        {
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            m_context = context;
            Start();

            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    TResult ret = _Run(param);
                    context.Post(delegate { Complete(ret); }, null);
                }
                catch (Exception ex)
                {
                    context.Post(delegate { Fail(ex); }, null);
                }
            });
        }

        /// <summary>
        /// asks the work to stop
        /// </summary>
        public void Cancel()
        {
            m_ifCancel = true;
        }

        /// <summary>
        /// the work was asked to stop
        /// </summary>
        protected bool IfCancel
        {
            get { return m_ifCancel; }
        }

        /// <summary>
        /// the worker runs
        /// </summary>
        public bool InProgress
        {
            get { return m_inProgress; }
        }

        /// <summary>
        /// reports the progress of the work
        /// </summary>
        protected void OnWorkerProgress(long current, long total, string message)
        {
            if (m_context == null)
                RaiseProgress(current, total, message);
            else
                m_context.Post(delegate { RaiseProgress(current, total, message); }, null);
        }

        #endregion

        #region Helpers

        private void Start()
        {
            m_ifCancel = false;
            m_inProgress = true;
        }

        private void RaiseProgress(long current, long total, string message)
        {
            WorkerProgressDelegate handler = WorkerProgress;
            if (handler != null)
                handler(this, current, total, message);
        }

        private void Complete(TResult ret)
        {
            try
            {
                ret = _RunAfter(ret);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }

            m_inProgress = false;
            WorkerCompletedDelegate handler = WorkerCompleted;
            if (handler != null)
                handler(this, true, ret);
        }

        private void Fail(Exception ex)
        {
            m_inProgress = false;
            s_log.Error(string.Format("{0} failed", GetType().Name), ex);

            WorkerExceptionDelegate exceptionHandler = WorkerException;
            if (exceptionHandler != null)
                exceptionHandler(this, ex);

            WorkerCompletedDelegate handler = WorkerCompleted;
            if (handler != null)
                handler(this, false, default(TResult));
        }

        #endregion
    }
}
