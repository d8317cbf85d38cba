/*
 * Drives a setup wizard whose pages are the items of a TabControl. Back and Next change the
 * selected index, and each command's enabled check reads that same index. As a result Back is off
 * on the first page, Next is off on the last, and Finish is on only on the last. The commands are
 * re-checked through CommandManager.RequerySuggested instead of raising their own event. Finish
 * marks the shared options as set up and saves them, and both Finish and Cancel report through
 * NotifyClose, true for finished and false for cancelled.
 */
using StudentProgressTracker.Settings;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace StudentProgressTracker.Wizard
{
    /// <summary>
    /// Steps through the wizard's pages, the items of its TabControl, and finishes the setup.
    /// </summary>
    public class WizardViewModel
    {
        private readonly TabControl _tabCtrl;

        public event Action<bool> NotifyClose;

        /// <summary>
        /// Returns the shared instance rather than a copy, so bindings on the pages edit the same
        /// options that Finish saves.
        /// </summary>
        public Options Options
        {
            get { return Options.Instance; }
        }

        public ICommand BackCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand FinishCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public WizardViewModel(TabControl tabCtrl)
        {
            _tabCtrl = tabCtrl;
            this.BackCommand = new Command(() => _tabCtrl.SelectedIndex--, () => _tabCtrl.SelectedIndex > 0);
            // With three pages: at index 0 only Next is enabled, at index 1 Back and Next are both
            // enabled, and at index 2 Next is off while Finish turns on.
            this.NextCommand = new Command(() => _tabCtrl.SelectedIndex++, () => _tabCtrl.SelectedIndex < _tabCtrl.Items.Count - 1);
            this.FinishCommand = new Command(Finish, () => _tabCtrl.SelectedIndex == _tabCtrl.Items.Count - 1);
            this.CancelCommand = new Command(() => NotifyClose(false), () => true);
        }

        private void Finish()
        {
            // IsSetup is set before Save so the written file records that setup finished.
            Options.Instance.IsSetup = true;
            Options.Instance.Save();
            NotifyClose(true);
        }

        private class Command : ICommand
        {
            private readonly Action _execute;
            private readonly Func<bool> _canExecute;

            public Command(Action execute, Func<bool> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            /// <summary>
            /// WPF re-runs CanExecute whenever RequerySuggested fires, for example after input or
            /// focus changes, so button states follow the selected tab without any manual
            /// notification.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return _canExecute();
            }

            public void Execute(object parameter)
            {
                _execute();
            }
        }
    }
}
