/*
 * Attached Source property for RichTextBox. Setting it to a XAML string parses the markup with
 * XamlReader and replaces the box's Document with the resulting FlowDocument. A null or empty
 * value is ignored and the current document is kept. Any failure while parsing or assigning is
 * swallowed silently.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Xml;

namespace Jaltelio.DST.FlowDocument
{
	public static class DynamicFlowDocument
	{
		public static readonly
			DependencyProperty SourceProperty
			= DependencyProperty.RegisterAttached("Source", typeof(string), typeof(DynamicFlowDocument),
										new FrameworkPropertyMetadata(OnSourceChanged));

		[System.Windows.AttachedPropertyBrowsableForType(typeof(RichTextBox))]
		public static string GetSource(RichTextBox d)
		{
			return (string)d.GetValue(SourceProperty);
		}

		public static void SetSource(RichTextBox d, string value)
		{
			d.SetValue(SourceProperty, value);
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var xaml = (string)e.NewValue;
			// Clearing Source therefore does not clear the displayed document.
			if (xaml.IsNullOrEmpty()) { return; }
			// If an exception is thrown before the assignment, such as for invalid markup, the
			// previous document remains and nothing is reported.
			try
			{
				// Both readers are disposed when the try block ends, after XamlReader.Load has
				// read them.
				using var stringReader = new StringReader(xaml);
				using var xmlReader = XmlReader.Create(stringReader);
				(d as RichTextBox).Document = XamlReader.Load(xmlReader) as System.Windows.Documents.FlowDocument;
			}
			catch
			{ }
		}
	}
}
