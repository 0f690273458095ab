/*
 * Adapts a delegate and an optional predicate to WPF's ICommand, casting each object parameter to
 * T before calling them. A CanExecuteChanged handler is hooked both to
 * CommandManager.RequerySuggested, so WPF re-queries the command on its own schedule, and to an
 * internal event that OnCanExecuteChanged raises when the owner asks.
 */
using System;
using System.Windows.Input;

namespace Evritor.FirmwareManagementTool.Frameworks
{
	public class DelegateCommand<T> : ICommand
	{
		private Action<T> action;
		private Predicate<T> condition;

    event EventHandler CanExecuteChangedInternal;

    public DelegateCommand(Action<T> action, Predicate<T> condition = null)
        {
            this.action = action;
            this.condition = condition;
        }
        
      event EventHandler ICommand.CanExecuteChanged
	  {
			add
			{
				CommandManager.RequerySuggested += value;
				this.CanExecuteChangedInternal += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
				this.CanExecuteChangedInternal -= value;
			}
	  }
      
        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always run.
            return this.condition == null ? true : this.condition((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.action((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            var eventhandler = CanExecuteChangedInternal;
            if (eventhandler != null)
            {
                eventhandler(this, EventArgs.Empty);
            }
        }
        private static bool DefaultCanExecute(object parameter)
        {
            return true;
        }           
	}
}
