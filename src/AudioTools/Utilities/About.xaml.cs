/*
 * Handlers for the About page's hyperlink buttons. SendEmail opens a mail composer addressed to
 * the button's content, with the Tag as subject when it is a string. ShowBrowser opens the content
 * as an absolute URI.
 */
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
				if (btn.Tag is string)
				{
					composer.Subject = (string)btn.Tag;
				}
				composer.To = btn.Content as string;
				composer.Show();
			}
		}

		private void ShowBrowser(object sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				HyperlinkButton btn = (HyperlinkButton)sender;
				WebBrowserTask browser = new WebBrowserTask();
				browser.Uri = new Uri(btn.Content as string, UriKind.Absolute);
				browser.Show();
			}
		}
	}
}
