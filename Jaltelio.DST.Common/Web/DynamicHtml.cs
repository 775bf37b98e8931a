/*
 * Attached Source property for WebBrowser: each time it changes to a non-empty string, the browser
 * is navigated to that string as HTML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jaltelio.DST.Web
{
	public static class DynamicHtml
	{
		#region Properties

		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.RegisterAttached( "Source", typeof(string), typeof(DynamicHtml), new FrameworkPropertyMetadata( OnSourceChanged ) );

		#endregion

		#region Methods

		[AttachedPropertyBrowsableForType( typeof(WebBrowser) )]
		public static string GetSource( WebBrowser d )
		{
			return (string)d.GetValue( SourceProperty );
		}

		public static void SetSource( WebBrowser d, string value )
		{
			d.SetValue( SourceProperty, value );
		}

		private static void OnSourceChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var html = (string) e.NewValue;
			// Null or empty values are ignored, so clearing Source leaves the current page
			// displayed.
			if ( html.IsNullOrEmpty() )
				return;

			// Targets other than WebBrowser are skipped by the as cast.
			try
			{
				( d as WebBrowser )?.NavigateToString( html );
			}
			catch
			{
				// - Eat the exception.
			}
		}

		#endregion
	}
}
