namespace audiotools
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using Microsoft.Phone.Controls;
	using Microsoft.Phone.Tasks;

	public partial class About : PhoneApplicationPage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public About()
		{
			InitializeComponent();
		}

		private void SendEmail(object sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				HyperlinkButton btn = (HyperlinkButton)sender;
				EmailComposeTask composer = new EmailComposeTask();
				if (((FrameworkElement)sender).Tag is string)
				{
					composer.Subject = (string)((FrameworkElement)sender).Tag;
				}
				composer.To = ((ContentControl)sender).Content as string;
				composer.Show();
			}
		}

		private void ShowBrowser(object sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				HyperlinkButton btn = (HyperlinkButton)sender;
				WebBrowserTask composer = new WebBrowserTask();
				composer.Uri = new Uri(((ContentControl)sender).Content as string, UriKind.Absolute);
				composer.Show();
			}
		}
	}
}
