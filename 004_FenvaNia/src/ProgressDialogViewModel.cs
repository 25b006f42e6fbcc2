/*
 * Runs a caller-supplied job on a BackgroundWorker while a dialog window stays open, with progress
 * reporting and cancellation enabled. The constructor wires the caller's handlers, Start launches
 * the work, and on completion the dialog is closed before the caller's completed handler runs.
 * Cancel, reached through CancelCommand, requests cancellation once, optionally shows
 * CancelMessage and raises CancelEvent. Close queues the closing onto the dialog's dispatcher so
 * the worker thread can call it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// ProgressDialog を表示したまま BackgroundWorker で処理を行う
    /// </summary>
    public class ProgressDialogViewModel : ViewModelBase
    {
        private readonly Window dialog;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private string _MessageText = "";
        private DelegateCommand _CancelCommand;

        /// <summary>
        /// キャンセルボタンが押されたときに発生
        /// </summary>
        public event EventHandler CancelEvent;

        public ProgressDialogViewModel(Window view, string title, DoWorkEventHandler doWork,
            ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler completed)
        {
            dialog = view;
            Title = title;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += doWork;
            worker.ProgressChanged += progressChanged;
            // 成功時は処理側が Close するが、キャンセル・エラー時もダイアログを閉じてから結果を通知する
            worker.RunWorkerCompleted += (s, e) =>
            {
                // CloseDialog checks IsVisible, so if the job already closed the dialog on success
                // this step does nothing.
                CloseDialog();
                completed(s, e);
            };
        }

        public string Title { get; private set; }

        /// <summary>
        /// キャンセル中に表示するメッセージ
        /// </summary>
        public string CancelMessage { get; set; }

        /// <summary>
        /// 表示中のメッセージ
        /// </summary>
        public string MessageText
        {
            get { return _MessageText; }
            set
            {
                _MessageText = value;
                OnPropertyChanged("MessageText");
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _CancelCommand ?? (_CancelCommand = new DelegateCommand(Cancel)); }
        }

        /// <summary>
        /// 処理を開始する
        /// </summary>
        public void Start(object argument)
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so Start
            // is only valid when no run is in progress.
            worker.RunWorkerAsync(argument);
        }

        /// <summary>
        /// ダイアログを閉じる（処理スレッドからも呼べる）
        /// </summary>
        public void Close()
        {
            dialog.Dispatcher.BeginInvoke(new Action(CloseDialog));
        }

        private void Cancel()
        {
            // A second click while a cancel is pending, or a click when nothing runs, is ignored,
            // so the message and CancelEvent happen at most once per run.
            if (!worker.IsBusy || worker.CancellationPending)
            {
                return;
            }
            if (!string.IsNullOrEmpty(CancelMessage))
            {
                MessageText = CancelMessage;
            }
            worker.CancelAsync();
            // The local copy keeps the null check and the call on the same delegate even if a
            // subscriber detaches in between.
            var handler = CancelEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void CloseDialog()
        {
            if (dialog.IsVisible)
            {
                dialog.Close();
            }
        }
    }
}
