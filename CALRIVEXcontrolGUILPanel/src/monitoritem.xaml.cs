/*
 * List row for one monitor that shows its channel and logical IDs and holds a title, model and
 * lock flag. It separates single from double clicks with a Windows Forms timer. A button click
 * starts the timer at the system double-click time. If the timer ticks without a double-click,
 * onItemClicked is raised. A double-click stops the timer and raises onItemDClicked instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.OperationLog;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// monitoritem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MonitorItem : UserControl, IDisposable
    {
        public event RoutedEventHandler onItemClicked;
        public event MouseButtonEventHandler onItemDClicked;

        public event EventHandler<RecvArg> onNotifyLogMessage;
        /// <summary>
        /// The timer is created in the constructor and released by Dispose.
        /// </summary>
        System.Windows.Forms.Timer m_ClickTimer = null;

        public MonitorItem()
        {
            InitializeComponent();
            this.IsLocked = false;
            m_ClickTimer = new System.Windows.Forms.Timer();
            m_ClickTimer.Tick += new System.EventHandler(this.m_ClickTimer_Tick);
        }

        public string ChnlID
        {
            get
            {
                return PhysicalNo.Text;
            }
            set
            {
                PhysicalNo.Text = value;
            }
        }

        public string LogicalID
        {
            get
            {
                return MonitorID.Text;
            }
            set
            {
                MonitorID.Text = value;
            }
        }

        private string decorderTitle;

        public string Title
        {
            set
            {
                decorderTitle = value;
            }

            get
            {
                return decorderTitle;
            }
        }

        private bool isLocked;

        public bool IsLocked
        {
            set
            {
                isLocked = value;
            }

            get
            {
                return isLocked;
            }
        }

        private string monModel;
        public string Model
        {
            get
            {
                return monModel;
            }
            set
            {
                monModel = value;
            }
        }

        /// <summary>
        /// Set by a double-click. A later tick that finds it set clears it instead of raising
        /// onItemClicked.
        /// </summary>
        private bool isDClick = false;

        private void m_ClickTimer_Tick(object sender, EventArgs e)
        {
            if (this.onNotifyLogMessage != null)
            {
                // Debug trace sent to whoever subscribed, on every tick.
                this.onNotifyLogMessage(this, new RecvArg("[CALL][MonitorItem] m_ClickTimer_Tick", LogLevel.debug));
            }
            // Stopping first makes each start produce at most one tick.
            this.m_ClickTimer.Stop();
            if (isDClick == false)
            {
                if (this.onItemClicked != null)
                {
                    // Raised with null event arguments, so handlers must not rely on e.
                    this.onItemClicked(this, null);
                }
            }
            else
            {
                isDClick = false;
            }


        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            isDClick = true;
            // Cancels the pending single click so that only onItemDClicked is raised for this
            // gesture.
            m_ClickTimer.Stop();

            if (onItemDClicked != null)
            {
                onItemDClicked(this, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The interval is read on every click, so a change to the system double-click time
            // takes effect on the next click.
            this.m_ClickTimer.Interval = System.Windows.Forms.SystemInformation.DoubleClickTime;
            this.m_ClickTimer.Start();
        }

        /// <summary>
        /// The timer is unsubscribed before it is disposed, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_ClickTimer.Tick -= this.m_ClickTimer_Tick;
            m_ClickTimer.Dispose();
            m_ClickTimer = null;            
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization has no effect on the outcome here, as the class shown
            // declares no finalizer.
            GC.SuppressFinalize(this);
        }
    }
}
