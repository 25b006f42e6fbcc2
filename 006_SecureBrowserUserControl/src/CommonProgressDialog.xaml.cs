/*
 * Runs a list of jobs on a background task behind a progress window, and the window closes itself
 * when the jobs finish. On load it shows or hides the cancel button and the label from
 * CancelEnable and LabelContent, then starts ThreadTask. Jobs run in list order, and an optional
 * per-job label text is pushed to the UI thread before each job starts. The first non-zero int
 * result is stored in Result and stops the queue. The cancel button only raises CancelClicked; the
 * subscriber decides what cancelling does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WpfCommonLib;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SecureBrowserUserControl
{
  /// <summary>
  /// CommonProgressDialog.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class CommonProgressDialog:WindowBase
  {
         /// <summary>
         /// Item1 is invoked with Item2 as its argument array, and a non-empty Item3 replaces the
         /// label text before that job starts; the list must be set before the window loads.
         /// </summary>
         public List<Tuple<Delegate, object[], string>> FuncList { get; set; }
        public bool CancelEnable { get; set; }
        public string LabelContent { get; set; }
        /// <summary>
        /// Stays 0 when every job returns null or 0; otherwise it holds the first non-zero result,
        /// e.g. jobs returning 0, 3, 5 leave 3 and the third job never runs.
        /// </summary>
        public int Result { get; set; } = 0;

        public event EventHandler<EventArgs> CancelClicked;

        public CommonProgressDialog()
        {
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // btnCancel : 설정에 따라 보이고 숨김
            if (this.CancelEnable)
                btnCancel.Visibility = Visibility.Visible;
            else
                btnCancel.Visibility = Visibility.Collapsed;


            // LabelContent : 텍스트가 있으면 보여주고 비어있으면 감춤
            if (string.IsNullOrEmpty(this.LabelContent))
            {
                lblContent.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblContent.Content = this.LabelContent;
                lblContent.Visibility = Visibility.Visible;
            }

            ThreadTask();
        }

        private void ThreadTask()
        {
            Action EndForm = () =>
            {
                this.Close();
            };

            Action<string> LabelChange = (s) =>
            {
                lblContent.Content = s;
            };

            // Jobs run on a thread-pool thread, so label changes and closing the window go through
            // the Dispatcher, as LabelChange and EndForm do.
            Task task = Task.Factory.StartNew(() =>
            {
                try
                {
                    for (int i = 0; i < FuncList.Count; i++)
                    {
                        var tuple = FuncList[i];

                        if (!string.IsNullOrEmpty(tuple.Item3))
                        {
                            this.Dispatcher.Invoke(LabelChange, tuple.Item3);
                        }

                        var jobResult = tuple.Item1.DynamicInvoke(tuple.Item2);

                        // A job returning null, such as a void delegate, counts as success; any
                        // other return value is unboxed as int.
                        if (jobResult != null && (int)jobResult != 0)
                        {
                            this.Result = (int)jobResult;
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs even when a job throws, so the window still closes; the exception
                    // itself stays inside the task.
                    this.Dispatcher.Invoke(EndForm);
                }
            }
            );
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked(new EventArgs());
        }

        protected virtual void OnCancelClicked(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            EventHandler<EventArgs> handler = CancelClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
