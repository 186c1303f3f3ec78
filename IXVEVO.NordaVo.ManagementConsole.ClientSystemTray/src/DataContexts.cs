/*
 * Holds two text values, Status and JAMStatus, and raises PropertyChanged with the property's name
 * whenever either is set to a different string, so bound views can refresh.
 */
namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    using System.ComponentModel;
    		
    public class DataContexts : INotifyPropertyChanged
		{
			private string status;

			private string jamstatus;
			public event PropertyChangedEventHandler PropertyChanged;
			public string Status
			{
				get
				{
					return this.status;
				}
				set
				{
					// Setting a string equal by value raises no event.
					if (status != value)
					{
						status = value;
						OnPropertyChanged("Status");
					}
				}
			}

			public string JAMStatus
			{
				get
				{
					return this.jamstatus;
				}
				set
				{
					if (jamstatus != value)
					{
						jamstatus = value;
						OnPropertyChanged("JAMStatus");
					}
				}
			}
			private void OnPropertyChanged(string propertyName)
			{
				// With no subscribers the event field is null, so nothing is raised.
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}
}
